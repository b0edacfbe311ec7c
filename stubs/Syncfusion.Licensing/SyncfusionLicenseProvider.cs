// Stand-in for Syncfusion.Licensing (commercial, not served): SyncfusionLicenseProvider, which takes the key the program registers.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
