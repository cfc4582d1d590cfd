/*
 * Holds plain settings with no defaults or validation: host names and URLs for version, checksum,
 * full-install zip and pack downloads, plus the local game and version paths.
 */
namespace GarlaRia.Models
{
    public class DownloaderConfiguration
    { 
        public string VersionHostName { get; set; }
        public string ChecksumHostName { get; set; }
        public string DownloadHostName { get; set; }
        public string FullInstallZipUrl { get; set; }
        public string PackManifestUrl { get; set; }
        public string PackDownloadHostName { get; set; }
       
        public string PathGame { get; set; }
        public string PathVersion { get; set; }
    }
    
}
