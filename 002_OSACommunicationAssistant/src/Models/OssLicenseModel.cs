/*
 * Immutable record of one open-source component: its name, version, project link, license name and
 * license link, all set once through the constructor.
 */
namespace OSACommunicationAssistant.Models
{
    internal class OssLicenseModel
    {
        public OssLicenseModel(string name, string version, string url, string license, string licenseURL)
        {
            Name = name;
            Version = version;
            URL = url;
            License = license;
            LicenseURL = licenseURL;
        }

        public string Name { get; }
        public string Version { get; }
        public string URL { get; }
        public string License { get; }
        public string LicenseURL { get; }
    }
}
