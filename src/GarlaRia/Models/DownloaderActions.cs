/*
 * Carries one settable callback that takes no arguments and is meant for downloader failure.
 */
using System;

namespace GarlaRia.Models
{
    public class DownloaderActions
    {
        public Action FailedRunDownloader { set; get; }
       
    }
}
