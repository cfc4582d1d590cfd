/*
 * Passes the stored remote version and update flag on to the DownloaderService. Run first
 * downloads and then repairs against the same version, so Downloader and versionRemote must be set
 * before either method is called.
 */
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Timers;
using GarlaRia.Controls;
using GarlaRia.Helpers;
using GarlaRia.Models;
using System.IO.Compression;
namespace GarlaRia.Services
{
    public class LauncherService
    {
        public int versionRemote { get; set; }
        public string PathLauncher { set; get; }
        public bool IsUptade { get; set; }
        public DownloaderService Downloader { get; set; }


        #region Methode
        public void RunReparer()
        {
            Downloader.Reparer(versionRemote);
        }
        public void Run()
        {
            this.Downloader.Run(this.versionRemote, this.IsUptade);
            this.RunReparer();
        }
        #endregion
    }
}
