/*
 * Describes one file to fetch by its remote Uri, local target, expected size and hash;
 * FileDownloader checks the size only when it is positive.
 */
using System;
namespace GarlaRia.Models
{
    public class FileGame
    {
        public Uri PathRemote { get; set; }
        public string PathLocal { get; set; }
        public long Size { get; set; }
        public string RelativePath { get; set; }
        public string Md5 { set; get; }
    }
}
