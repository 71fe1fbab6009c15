/*
 * Stand-in for Syncfusion.Licensing: keeps the key it is given and validates nothing; no key is
 * made or accepted here.
 */
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string LicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey) => LicenseKey = licenseKey;
    }
}
