/*
 * Reads and writes raw byte files. User data lives under Application.persistentDataPath, and
 * bundled data is fetched from inside the app package through a jar:file URL. Every method is
 * static and takes a name relative to its base folder. The loaders return null instead of throwing
 * when a user file is absent.
 */
using UnityEngine;
using System;
using System.IO;

public class DAT {
    public DAT() {
    }
    /// <summary>
    /// Create the user DAT.
    /// </summary>
    /// <param name='fileName'>
    /// File name.
    /// </param>
    /// <param name='data'>
    /// Data.
    /// </param>

    public static void CreateUserDAT(string fileName, byte[] data) {
        // fileName may contain subfolders, so the parent directory is created first to let the
        // first save succeed. An existing file is deleted before it is rewritten.
        FileInfo file = new FileInfo(Application.persistentDataPath + "/" + fileName);
        if (!file.Exists) {
            file.Directory.Create();
        } else {
            file.Delete();
        }

        File.WriteAllBytes(Application.persistentDataPath + "/" + fileName, data);
    }
    /// <summary>
    /// Loads the user DAT.
    /// </summary>
    /// <returns>
    /// The user DAT.
    /// </returns>
    /// <param name='fileName'>
    /// File name.
    /// </param>
    public static byte[] LoadUserDAT(string fileName) {
        string filePath = Application.persistentDataPath + "/" + fileName;

        Utils.LogWarning("DAT:LoadUserDAT() filePath:" + filePath + " START");

        FileInfo file = new FileInfo(Application.persistentDataPath + "/" + fileName);

        // A missing file gives null, so callers must read null as no saved data.
        if (file.Exists) {
            Utils.LogWarning("DAT:LoadUserDAT() filePath:" + filePath + " Exist ");

            byte[] data = File.ReadAllBytes(filePath);

            return data;
        }
        return null;
    }

    public static byte[] LoadAppBundleDAT(string fileName) {
        // Builds a jar:file URL to an entry under assets/ inside the archive at
        // Application.dataPath.
        string filePath = "jar:file://" + Application.dataPath + "!/assets/" + fileName;
        Utils.LogWarning("DAT:LoadAppBundleDAT() filePath:" + filePath + " START");
        WWW www = new WWW(filePath);
        while (!www.isDone) ;
        Utils.LogWarning("DAT:LoadAppBundleDAT() filePath:" + filePath + " DONE! Data:" + www.text);
        byte[] data = www.bytes;
        www.Dispose();
        System.GC.Collect();
        return data;
    }

    private static byte[] _ReadStream(string filePath) {
        if (File.Exists(filePath)) {
            FileStream s = File.OpenRead(filePath);
            if (s != null) {
                byte[] data = File.ReadAllBytes(filePath);
                return data;
            }
        }
        return null;
    }
}
