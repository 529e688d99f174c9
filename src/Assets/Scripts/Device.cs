/*
 * Sorts the screen's height-to-width ratio into an ASPECT_RATIO value once in Init. It also
 * exposes fixed density and physical-width constants, chosen from the screen width. Init must run
 * before aspectRatio is read; until then aspectRatio holds the enum default.
 */
using UnityEngine;

public class Device {
    public static int BASE_PPI = 326;

    public static float SCREEN_INCH_WIDE_IPHONE = 1.96319f;
    public static float SCREEN_INCH_WIDE_IPAD = 5.818181f;

    public static int PPI_IPHONE = 163;
    public static int PPI_IPHONE4 = 326;
    public static int PPI_IPAD = 132;
    public static int PPI_IPAD3 = 264;

    public static ASPECT_RATIO aspectRatio;

    public static void Init() {
        float curAspect = ((float) Screen.height) / Screen.width;

        Debug.LogWarning("Screen DPI:" + Screen.dpi);

        // Each ratio matches within 0.01. A 960 by 640 portrait screen gives 1.5 and so RATIO3_2.
        // Anything unmatched, including landscape ratios below 1, falls through to RATIO4_3.
        if (Mathf.Abs(curAspect - 1.5f) < 0.01f) {
            aspectRatio = ASPECT_RATIO.RATIO3_2;
        } else if (Mathf.Abs(curAspect - 1.775f) < 0.01f) {
            aspectRatio = ASPECT_RATIO.RATIO16_9;
        } else if (Mathf.Abs(curAspect - 1.706f) < 0.01f) {
            aspectRatio = ASPECT_RATIO.RATIO10_7;
        } else if (Mathf.Abs(curAspect - 1.6f) < 0.01f) {
            aspectRatio = ASPECT_RATIO.RATIO16_10;
        } else if (Mathf.Abs(curAspect - 1.666f) < 0.01f) {
            aspectRatio = ASPECT_RATIO.RATIO5_3;
        } else {
            aspectRatio = ASPECT_RATIO.RATIO4_3;
        }

        Utils.LogWarning(aspectRatio.ToString());
    }

    public static int screenPPI {
        get {
            // Returns PPI_IPHONE on every device.
            return PPI_IPHONE;
        }
    }

    public static float screenInchWide {
        get {
		
            // Only widths of exactly 320 or 640 pixels select SCREEN_INCH_WIDE_IPHONE; every other
            // width gets SCREEN_INCH_WIDE_IPAD.
            switch (Screen.width) {
                case 320:
                case 640:
                    return SCREEN_INCH_WIDE_IPHONE;
			
                default:
                    return SCREEN_INCH_WIDE_IPAD;
            }
        }
    }
}
