public class TestConstant {
    // Google Play's static test product
    public static string TestPurchaseWorldId = "android.test.purchased";
}
