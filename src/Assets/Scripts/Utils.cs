using UnityEngine;
using System;

public class Utils {
    public static void Log(object message) {
        Debug.Log(message);
    }

    public static void LogWarning(object message) {
        Debug.LogWarning(message);
    }

    public static void LogError(object message) {
        Debug.LogError(message);
    }

    public static Color Color32(int r, int g, int b, int a = 255) {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    public static void GCCollect() {
        GC.Collect();
    }
}
