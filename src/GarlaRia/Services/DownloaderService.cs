/*
 * Brings a local game folder up to date with a remote manifest and reports progress through
 * events. Run picks one of two routes: when the version file is absent or the game folder is
 * missing or empty, it fetches one full archive and unpacks it in place of the folder; otherwise
 * it builds a list of missing or changed files from a checksum listing and downloads them. That
 * list is first tried against an optional pack manifest, which groups files into zip packs fetched
 * by ranged parallel HTTP; if any file cannot be mapped, it falls back to fetching files one by
 * one in parallel with retries. Ranged downloads keep part files on disk so a later attempt can
 * resume them. The version file is written only after a route reports success.
 */
using GarlaRia.Controls;
using GarlaRia.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace GarlaRia.Services
{
    /// <summary>
    /// Shares the size counters (Size, SizeAlreadyDownloaded, FilesDownloaded) across all download
    /// routes. Each route resets them before it starts, so only one download should run per
    /// instance at a time.
    /// </summary>
    public class DownloaderService : LauncherService
    {
        /// <summary>
        /// Upper bound on the parallel loop's concurrency in DownloadSmallFilesParallel.
        /// ServicePointManager is raised to 128 connections so HTTP does not become the limit below
        /// this.
        /// </summary>
        private const int SMALL_FILE_PARALLEL_DOWNLOADS = 24;
        /// <summary>
        /// Attempts per file before the whole per-file download fails; with 4 attempts the backoff
        /// sleeps are 350, 700 and 1050 ms.
        /// </summary>
        private const int SMALL_FILE_MAX_RETRIES = 4;
        /// <summary>
        /// Guards the two per-file dictionaries, _smallFilesCompletedBytes, and the
        /// SizeAlreadyDownloaded writes that follow from them, because progress reports and
        /// completions arrive from many worker threads at once.
        /// </summary>
        private readonly object _smallDownloadLock = new object();
        /// <summary>
        /// Bytes received so far for each file still in flight, keyed by local path with
        /// case-insensitive matching. An entry moves into _smallFilesCompletedBytes when its file
        /// finishes.
        /// </summary>
        private readonly Dictionary<string, long> _smallActiveBytes = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Latest reported speed in KB/s for each file in flight; summed to give the aggregate
        /// speed shown to the user.
        /// </summary>
        private readonly Dictionary<string, long> _smallActiveSpeeds = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Total declared size of the files that have finished; summed with the in-flight bytes to
        /// give overall progress.
        /// </summary>
        private long _smallFilesCompletedBytes;

        public DownloaderService(DownloaderConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        ///     Retrieves the download configuration used by the downloader.
        /// </summary>
        public DownloaderConfiguration Configuration { get; private set; }

        private FileDownloader _currentDownload;
        /// <summary>
        /// Raised with a List&lt;string&gt; as sender holding, in order, the total bytes, percent,
        /// speed in KB/s and current bytes, and null event args; SpeedStatsTimer_Elapsed forwards
        /// whatever sender it receives instead.
        /// </summary>
        public event EventHandler DownloadSpeedChanged;
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;
        /// <summary>
        /// Raised with the number of items about to be fetched as sender (files, packs, or 1 for
        /// the full archive).
        /// </summary>
        public event EventHandler DownloadStarting;
        public event EventHandler DownloadCompleted;
        /// <summary>
        /// Raised with a two-item List&lt;string&gt; as sender: a stage label and a progress text
        /// such as "3/10 - 30 %".
        /// </summary>
        public event EventHandler CheckFileChanged;

        /// <summary>
        ///     Indicates the number of already downloaded files.
        /// </summary>
        public int FilesDownloaded { get; private set; }

        /// <summary>
        ///     Holds the total download size.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        ///     Holds the size that has been downloaded so far.
        /// </summary>
        public long SizeAlreadyDownloaded { get; set; }

        /// <summary>
        ///     Detects if the download is compressed.
        /// </summary>
        public bool IsZip { get; set; }

        /// <summary>
        ///     Repairs and verify the game files.
        /// </summary>
        /// <param name="version">
        ///     The version written once the repair succeeds. A file that cannot be fetched throws.
        /// </param>
        public void Reparer(int version)
        {
            // GetFilesMissing always re-hashes every listed file, so a repair catches corrupted
            // files as well as absent ones; its Item3 is always 0.
            Tuple<FileGame[], string[],int> urls = GetFilesMissing();
            if (urls != null)
            {
                FilesDownloaded = urls.Item3;
                // An empty list means every file already matches, so the version is written
                // without any network download.
                if (urls.Item1.Length == 0 || Download(urls))
                {
                    File.WriteAllText(Configuration.PathVersion, version.ToString());
                }
                else
                {
                    // A failed repair throws instead of returning, so the caller cannot mistake it
                    // for success and the version file is left unchanged.
                    throw new IOException("Réparation incomplète");
                }
            }
        }

        public void Run(int version, bool IsUptade) {
            // A first install uses the single full archive only when this is not an update and the
            // disk has no usable install.
            if (!IsUptade && ShouldUseFullInstallZip())
            {
                if (DownloadFullInstallZip())
                {
                    File.WriteAllText(Configuration.PathVersion, version.ToString());
                }
                // Returns whether or not the archive route succeeded; on failure the version file
                // is untouched, so the next Run checks the disk again and picks the full-archive
                // route again.
                return;
            }

            // For an update this is the same hash comparison as a repair; for a plain run GetFiles
            // also counts files that already match.
            Tuple<FileGame[], string[], int> urls = GetFiles(IsUptade);
            if (urls == null)
            {
                return;
            }

            // Item3 counts files that were already correct, so the UI's file counter starts from
            // them rather than from zero.
            FilesDownloaded = urls.Item3;
            if (Download(urls))
            {
                File.WriteAllText(Configuration.PathVersion, version.ToString());
            }
            return;
        }

        /// <summary>
        ///     Downloads the missing game files according to the remote checksum file.
        /// </summary>
        /// <param name="urls">
        ///     Tuple that holds the missing file's URIs.
        /// </param>

        private bool Download(Tuple<FileGame[], string[], int> urls)
        {
            // Nothing to fetch counts as success, so callers write the version file.
            if (urls == null || urls.Item1 == null || urls.Item1.Length == 0)
            {
                return true;
            }

            // The pack route is tried first; it returns false whenever the manifest is absent, a
            // file cannot be mapped, or any step throws, and then the per-file route takes over.
            if (TryDownloadUsingPacks(urls.Item1))
            {
                return true;
            }

            return DownloadSmallFilesParallel(urls);
        }

        private bool DownloadSmallFilesParallel(Tuple<FileGame[], string[], int> urls)
        {
            // Clears counters left from any previous run so the totals published below start at
            // zero.
            lock (_smallDownloadLock)
            {
                _smallFilesCompletedBytes = 0;
                _smallActiveBytes.Clear();
                _smallActiveSpeeds.Clear();
                SizeAlreadyDownloaded = 0;
            }

            // Uses the declared sizes when at least one is positive; if all are zero, Size keeps
            // the value GetFiles or GetFilesMissing accumulated.
            long computedSize = urls.Item1.Sum(x => x.Size);
            if (computedSize > 0)
            {
                Size = computedSize;
            }

            // These ServicePointManager settings are process-wide, so they also affect every other
            // HTTP request in the application.
            ServicePointManager.DefaultConnectionLimit = 128;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.UseNagleAlgorithm = false;

            // Item2 comes from GetFiles as every listed path, or from GetFilesMissing as one size
            // per missing file, so the count reported here differs between the two sources.
            DownloadStarting?.Invoke(urls.Item2.Length, null);

            try
            {
                // Each file is handled on a thread-pool worker with at most 24 running at once; an
                // exception from any worker ends the loop and surfaces as an AggregateException.
                Parallel.ForEach(
                    urls.Item1,
                    new ParallelOptions { MaxDegreeOfParallelism = SMALL_FILE_PARALLEL_DOWNLOADS },
                    f =>
                    {
                        bool ok = false;

                        // Retries the same file until one attempt reports success or the attempt
                        // limit is reached.
                        for (int attempt = 1; attempt <= SMALL_FILE_MAX_RETRIES && !ok; attempt++)
                        {
                            // A fresh wait handle and downloader per attempt keep a late signal
                            // from a failed attempt from waking the next one.
                            using (AutoResetEvent waitHandle = new AutoResetEvent(false))
                            {
                                FileDownloader downloader = new FileDownloader();

                                try
                                {
                                    // The downloader is given this service, so it can report
                                    // progress through ReportSmallFileProgress; the worker then
                                    // blocks on the handle until the downloader signals the end of
                                    // this attempt.
                                    downloader.Download(waitHandle, f, this);
                                    waitHandle.WaitOne();

                                    try
                                    {
                                        // Stops the downloader's stall timer so it cannot fire
                                        // after the attempt has ended; any exception from stopping
                                        // it is ignored.
                                        downloader.StallTimer.Stop();
                                    }
                                    catch
                                    {
                                    }

                                    // Success needs both flags: no failure recorded and the file
                                    // marked as downloaded.
                                    ok = !downloader.DownLoadFailed && downloader.IsDownLoaded;

                                    if (!ok && attempt < SMALL_FILE_MAX_RETRIES)
                                    {
                                        // Linear backoff between attempts, for example 350 ms
                                        // after attempt 1 and 1050 ms after attempt 3, with no
                                        // sleep after the last attempt.
                                        Thread.Sleep(Math.Min(350 * attempt, 1500));
                                    }
                                }
                                finally
                                {
                                    try { waitHandle.Dispose(); } catch { }
                                }
                            }
                        }

                        // After the last failed attempt, this exception aborts the whole parallel
                        // loop, and the catch below turns it into a false result.
                        if (!ok)
                        {
                            throw new IOException("Téléchargement impossible: " + f.PathLocal);
                        }

                        // Completion folds the file's declared size into the completed total
                        // before the per-file progress event fires.
                        MarkSmallFileCompleted(f);
                        DownloadProgressChanged?.Invoke(this, null);
                    });

                // forceComplete lets this final report reach 100 percent; every other report is
                // capped at 99.
                PublishSmallFilesProgress(0, true);
                return true;
            }
            catch
            {
                // Any failure, including one file running out of retries, reports false so Run and
                // Reparer do not write the version.
                return false;
            }
        }

        /// <summary>
        /// Stores one file's progress for the aggregate view. Bytes are clamped to zero and to both
        /// the transfer total and the declared size, so with fileBytesReceived 1200, fileTotalBytes
        /// 1000 and Size 900 the stored value is 900.
        /// </summary>
        public void ReportSmallFileProgress(FileGame file, long fileBytesReceived, long fileTotalBytes, long speedKb)
        {
            lock (_smallDownloadLock)
            {
                long clamped = Math.Max(0, fileBytesReceived);

                if (fileTotalBytes > 0)
                {
                    clamped = Math.Min(clamped, fileTotalBytes);
                }

                if (file.Size > 0)
                {
                    clamped = Math.Min(clamped, file.Size);
                }

                _smallActiveBytes[file.PathLocal] = clamped;
                _smallActiveSpeeds[file.PathLocal] = Math.Max(0, speedKb);
            }

            // Publishing happens outside the lock because it takes the lock again and then raises
            // events to outside handlers.
            PublishSmallFilesProgress(0, false);
        }

        /// <summary>
        /// Moves a finished file from the in-flight maps to the completed total, so its bytes are
        /// not counted twice.
        /// </summary>
        private void MarkSmallFileCompleted(FileGame file)
        {
            lock (_smallDownloadLock)
            {
                _smallActiveBytes.Remove(file.PathLocal);
                _smallActiveSpeeds.Remove(file.PathLocal);
                _smallFilesCompletedBytes += file.Size;

                // Caps the completed total at Size, so a declared size larger than the real file
                // cannot push progress past 100 percent.
                if (Size > 0 && _smallFilesCompletedBytes > Size)
                {
                    _smallFilesCompletedBytes = Size;
                }

                SizeAlreadyDownloaded = _smallFilesCompletedBytes;
            }

            PublishSmallFilesProgress(0, false);
        }

        /// <summary>
        /// Combines completed and in-flight bytes into one progress event. For example, Size 1000
        /// with 400 completed and 150 in flight gives current 550 and 55 percent.
        /// </summary>
        private void PublishSmallFilesProgress(long fallbackSpeedKb, bool forceComplete)
        {
            // Falls back to 1 when Size is unknown, so the division below cannot divide by zero;
            // current is then also clamped to 1.
            long total = Size > 0 ? Size : 1;

            long current;
            long speed;

            lock (_smallDownloadLock)
            {
                current = _smallFilesCompletedBytes + _smallActiveBytes.Values.Sum();

                if (current > total)
                {
                    current = total;
                }

                SizeAlreadyDownloaded = current;

                speed = _smallActiveSpeeds.Values.Sum();

                // When no file has reported a speed yet, the fallback argument is used; every
                // caller in this class passes 0.
                if (speed <= 0)
                {
                    speed = Math.Max(0, fallbackSpeedKb);
                }
            }

            // Ordinary reports stop at 99 percent so the UI shows 100 only when the final call
            // sets forceComplete.
            int percent = total <= 0
                ? 0
                : (int)Math.Min(forceComplete ? 100 : 99, (current * 100) / total);

            // The payload order (total, percent, speed, current) matches the other
            // DownloadSpeedChanged calls in this class.
            DownloadSpeedChanged?.Invoke(
                new List<string>
                {
                    total.ToString(),
                    percent.ToString(),
                    speed.ToString(),
                    current.ToString()
                },
                null);
        }

        /// <summary>
        /// Shape of the pack manifest JSON read by DataContractJsonSerializer; the JSON keys must
        /// match the property names exactly. The Files and Packs lists drive how files are mapped
        /// to packs.
        /// </summary>
        [DataContract]
        private sealed class PackManifest
        {
            [DataMember] public long Version { get; set; }
            [DataMember] public string CreatedUtc { get; set; }
            [DataMember] public long MaxPackSize { get; set; }
            [DataMember] public int TotalFiles { get; set; }
            [DataMember] public int TotalPacks { get; set; }
            [DataMember] public long TotalSize { get; set; }
            [DataMember] public List<PackManifestPack> Packs { get; set; }
            [DataMember] public List<PackManifestFile> Files { get; set; }
        }

        /// <summary>
        /// One downloadable zip pack: its file name under the pack base URL, its byte size, and an
        /// optional hex SHA-256 checked after download.
        /// </summary>
        [DataContract]
        private sealed class PackManifestPack
        {
            [DataMember] public string Name { get; set; }
            [DataMember] public long Size { get; set; }
            [DataMember] public string Sha256 { get; set; }
            [DataMember] public List<string> Files { get; set; }
        }

        /// <summary>
        /// One game file inside a pack: its relative path, the expected extracted size, and the
        /// name of the pack that holds it.
        /// </summary>
        [DataContract]
        private sealed class PackManifestFile
        {
            [DataMember] public string Path { get; set; }
            [DataMember] public long Size { get; set; }
            [DataMember] public string Sha256 { get; set; }
            [DataMember] public string Pack { get; set; }
        }

        /// <summary>
        /// Maps every missing file to a pack, downloads the needed packs into a cache folder, then
        /// extracts only the missing entries. Mapping is all or nothing: one unmapped file returns
        /// false, and the caller then downloads everything per file.
        /// </summary>
        private bool TryDownloadUsingPacks(FileGame[] missingFiles)
        {
            try
            {
                PackManifest manifest = LoadPackManifest();
                if (manifest == null || manifest.Files == null || manifest.Packs == null)
                {
                    return false;
                }

                // Keys are normalized paths with forward slashes and no leading slash, compared
                // case-insensitively; when a path appears twice the first entry wins. Entries with
                // no path or no pack are dropped.
                Dictionary<string, PackManifestFile> manifestFiles = manifest.Files
                    .Where(x => !string.IsNullOrWhiteSpace(x.Path) && !string.IsNullOrWhiteSpace(x.Pack))
                    .GroupBy(x => NormalizeManifestPath(x.Path), StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);

                // Pack names are also deduplicated case-insensitively, with the first entry
                // winning.
                Dictionary<string, PackManifestPack> manifestPacks = manifest.Packs
                    .Where(x => !string.IsNullOrWhiteSpace(x.Name))
                    .GroupBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);

                Dictionary<string, List<FileGame>> missingByPack = new Dictionary<string, List<FileGame>>(StringComparer.OrdinalIgnoreCase);

                foreach (FileGame file in missingFiles)
                {
                    // RelativePath is normalized the same way as the manifest keys, so
                    // "data\a.bin" and "/data/a.bin" both find "data/a.bin".
                    string rel = NormalizeManifestPath(file.RelativePath);

                    if (string.IsNullOrWhiteSpace(rel) || !manifestFiles.ContainsKey(rel))
                    {
                        return false;
                    }

                    PackManifestFile pf = manifestFiles[rel];

                    // A file that names a pack missing from the pack list also abandons the pack
                    // route.
                    if (!manifestPacks.ContainsKey(pf.Pack))
                    {
                        return false;
                    }

                    if (!missingByPack.ContainsKey(pf.Pack))
                    {
                        missingByPack[pf.Pack] = new List<FileGame>();
                    }

                    missingByPack[pf.Pack].Add(file);
                }

                // Reached only when missingFiles is empty, since every other file either adds an
                // entry or returns above.
                if (missingByPack.Count == 0)
                {
                    return true;
                }

                // The cache sits next to the game folder, so deleting or replacing the game folder
                // does not remove cached packs.
                string packsCache = Path.Combine(GetLauncherRootPath(), "packs_cache");
                Directory.CreateDirectory(packsCache);

                // Only packs that hold at least one missing file are counted. For example, two
                // needed packs of 40 MB and 60 MB give a 100 MB total, even if the manifest lists
                // more.
                long totalPacksSize = missingByPack.Keys.Sum(x => manifestPacks[x].Size);

                // Without positive pack sizes there is no progress total to report against, so the
                // per-file route is used instead.
                if (totalPacksSize <= 0)
                {
                    return false;
                }

                // Progress from here on is measured in pack bytes rather than game-file bytes.
                Size = totalPacksSize;
                SizeAlreadyDownloaded = 0;
                FilesDownloaded = 0;

                DownloadStarting?.Invoke(missingByPack.Count, null);

                long downloaded = 0;
                int packIndex = 0;
                List<string> downloadedPackPaths = new List<string>();

                foreach (KeyValuePair<string, List<FileGame>> kv in missingByPack)
                {
                    packIndex++;
                    string packName = kv.Key;
                    PackManifestPack pack = manifestPacks[packName];
                    string packUrl = GetPackUrl(packName);
                    string packPath = Path.Combine(packsCache, packName);

                    // Rejects pack names that would resolve outside the cache folder, such as
                    // names containing "..".
                    if (!IsInsideFolder(packsCache, packPath))
                    {
                        return false;
                    }

                    // A cached pack is reused when its length matches and its hash matches or no
                    // hash is given, so an earlier interrupted run does not have to download it
                    // again.
                    if (!File.Exists(packPath) || new FileInfo(packPath).Length != pack.Size || !VerifySha256IfNeeded(packPath, pack.Sha256))
                    {
                        // The pack is written under a ".download" name and renamed only when
                        // complete, so a half-written file never sits at packPath.
                        string tempPack = packPath + ".download";
                        SafeDelete(packPath);

                        // Falls back to asking the server for the size when the manifest gives
                        // none; a non-positive size makes the ranged downloader use a single
                        // connection.
                        long remotePackSize = pack.Size > 0 ? pack.Size : GetRemoteFileSize(packUrl);

                        // Passes the bytes already done and the grand total, so the ranged
                        // downloader reports progress across all packs instead of within this
                        // pack; assembly messages are turned off here.
                        if (!DownloadZipWithParallelRanges(packUrl, tempPack, remotePackSize, downloaded, totalPacksSize, false))
                        {
                            return false;
                        }

                        SafeDelete(packPath);
                        File.Move(tempPack, packPath);

                        // These checks throw instead of returning false; the catch at the end
                        // converts them to false, which leaves the bad pack in the cache for the
                        // check above to catch next time.
                        if (pack.Size > 0 && new FileInfo(packPath).Length != pack.Size)
                        {
                            throw new IOException("Pack incomplet: " + packName);
                        }

                        if (!VerifySha256IfNeeded(packPath, pack.Sha256))
                        {
                            throw new IOException("Hash pack invalide: " + packName);
                        }
                    }

                    // Advances by the declared size, whether the pack was downloaded or reused
                    // from the cache.
                    downloaded += pack.Size;
                    SizeAlreadyDownloaded = Math.Min(totalPacksSize, downloaded);
                    downloadedPackPaths.Add(packName);

                    // Capped at 99 percent because extraction still follows.
                    int percent = totalPacksSize <= 0 ? 100 : (int)Math.Min(99, (downloaded * 100) / totalPacksSize);
                    DownloadSpeedChanged?.Invoke(
                        new List<string> { totalPacksSize.ToString(), percent.ToString(), "0", SizeAlreadyDownloaded.ToString() },
                        null);
                }

                CheckFileChanged?.Invoke(
                    new List<string> { "Extraction des fichiers", "0/" + missingFiles.Length + " - 0 %" },
                    null);

                int extracted = 0;
                // At least 1 so the percentage division during extraction cannot divide by zero.
                int totalToExtract = Math.Max(1, missingFiles.Length);

                foreach (KeyValuePair<string, List<FileGame>> kv in missingByPack)
                {
                    string packPath = Path.Combine(packsCache, kv.Key);
                    // extracted is passed by reference so the count and percentage keep running
                    // across packs instead of restarting for each pack.
                    ExtractNeededFilesFromPack(packPath, kv.Value, manifestFiles, ref extracted, totalToExtract);
                    FilesDownloaded += kv.Value.Count;
                    DownloadProgressChanged?.Invoke(this, null);
                }

                CheckFileChanged?.Invoke(
                    new List<string> { "Extraction des fichiers", totalToExtract + "/" + totalToExtract + " - 100 %" },
                    null);

                // The cache is removed only after every pack has been extracted; a failure earlier
                // leaves it in place so verified packs can be reused.
                SafeDeleteDirectory(packsCache);

                return true;
            }
            catch
            {
                // Any exception, from network, parsing, hashing or extraction, sends the caller to
                // the per-file route; files already extracted are simply downloaded again.
                return false;
            }
        }

        /// <summary>
        /// Returns null when no manifest URL is configured, which turns the pack route off.
        /// </summary>
        private PackManifest LoadPackManifest()
        {
            if (string.IsNullOrWhiteSpace(Configuration.PackManifestUrl))
            {
                return null;
            }

            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Proxy = null;

                // Adds a changing nocache parameter so no cache returns an old manifest; it uses &
                // when the URL already has a query, so "m.json?v=1" becomes
                // "m.json?v=1&nocache=…".
                string json = client.DownloadString(
                    Configuration.PackManifestUrl +
                    (Configuration.PackManifestUrl.Contains("?") ? "&" : "?") +
                    "nocache=" +
                    DateTime.Now.Ticks);

                // The JSON is re-encoded to UTF-8 bytes because the serializer reads from a
                // stream; a root that does not fit PackManifest gives null through the as cast.
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(PackManifest));
                    return serializer.ReadObject(ms) as PackManifest;
                }
            }
        }

        private string GetPackUrl(string packName)
        {
            string packsBase = Configuration.PackDownloadHostName;

            if (string.IsNullOrWhiteSpace(packsBase))
            {
                string appBase = Configuration.DownloadHostName.TrimEnd('/');

                int appIndex = appBase.LastIndexOf("/app", StringComparison.OrdinalIgnoreCase);
                if (appIndex >= 0)
                {
                    packsBase = appBase.Substring(0, appIndex) + "/packs/";
                }
                else
                {
                    // Without an "/app" segment, the packs folder is addressed relative to the
                    // file host through "../", so the server resolves it as a sibling folder.
                    packsBase = appBase + "/../packs/";
                }
            }

            // Escapes the pack name so spaces and similar characters are valid in the URL; the
            // base has its trailing slash trimmed so exactly one slash joins the two.
            return packsBase.TrimEnd('/') + "/" + Uri.EscapeUriString(packName);
        }

        /// <summary>
        /// Extracts only the entries whose normalized path is in the given list, overwriting files
        /// under the game folder and checking each against the manifest size.
        /// </summary>
        private void ExtractNeededFilesFromPack(
            string packPath,
            List<FileGame> files,
            Dictionary<string, PackManifestFile> manifestFiles,
            ref int extracted,
            int totalToExtract)
        {
            HashSet<string> neededPaths = new HashSet<string>(
                files.Select(x => NormalizeManifestPath(x.RelativePath)),
                StringComparer.OrdinalIgnoreCase);

            using (ZipArchive archive = ZipFile.OpenRead(packPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Directory entries have an empty Name, so they are skipped; their folders are
                    // created below as parents of the files.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        continue;
                    }

                    string entryPath = NormalizeManifestPath(entry.FullName);

                    if (!neededPaths.Contains(entryPath))
                    {
                        continue;
                    }

                    // Resolves the destination under the game folder and rejects any entry whose
                    // full path falls outside it, such as one containing "..".
                    string destination = Path.GetFullPath(Path.Combine(
                        Configuration.PathGame,
                        entryPath.Replace('/', Path.DirectorySeparatorChar)));

                    string fullGame = Path.GetFullPath(Configuration.PathGame);

                    if (!destination.StartsWith(fullGame, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Pack invalide: chemin dangereux.");
                    }

                    string parent = Path.GetDirectoryName(destination);

                    if (!Directory.Exists(parent))
                    {
                        Directory.CreateDirectory(parent);
                    }

                    // Overwrites the existing file, which is the damaged or outdated copy being
                    // replaced.
                    entry.ExtractToFile(destination, true);

                    PackManifestFile expected;
                    if (manifestFiles.TryGetValue(entryPath, out expected))
                    {
                        // Checks only the size; an entry's Sha256 from the manifest is not
                        // compared after extraction.
                        if (expected.Size > 0 && new FileInfo(destination).Length != expected.Size)
                        {
                            throw new IOException("Fichier extrait invalide: " + entryPath);
                        }
                    }

                    extracted++;

                    // Percentage over all missing files, not just this pack. For example, 30 of
                    // 120 gives 25 percent.
                    int percent = (int)Math.Min(100, (100.0 / Math.Max(1, totalToExtract)) * extracted);

                    CheckFileChanged?.Invoke(
                        new List<string> { "Extraction des fichiers", extracted + "/" + totalToExtract + " - " + percent + " %" },
                        null);
                }
            }
        }

        /// <summary>
        /// Appends a trailing separator to the root before the prefix test, so "C:\game\a.txt" is
        /// inside "C:\game" while "C:\gamex\a.txt" is not; an empty folder means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);

            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Turns backslashes into forward slashes and drops leading slashes, so "\data\x.bin"
        /// becomes "data/x.bin"; a null or blank path becomes an empty string.
        /// </summary>
        private static string NormalizeManifestPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            return path.Replace('\\', '/').TrimStart('/');
        }

        /// <summary>
        /// An empty expected hash passes without reading the file, so packs with no hash are
        /// trusted on size alone.
        /// </summary>
        private static bool VerifySha256IfNeeded(string path, string expected)
        {
            if (string.IsNullOrWhiteSpace(expected))
            {
                return true;
            }

            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024))
            {
                // Hex-encodes the digest with no dashes and compares it without regard to case, so
                // an upper-case manifest hash still matches.
                string hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                return string.Equals(hash, expected, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// True when there is no version file, no game folder, or no file anywhere under the game
        /// folder; any error while listing the folder also counts as an empty install.
        /// </summary>
        private bool ShouldUseFullInstallZip()
        {
            if (!File.Exists(Configuration.PathVersion))
            {
                return true;
            }

            if (!Directory.Exists(Configuration.PathGame))
            {
                return true;
            }

            try
            {
                return Directory.GetFiles(Configuration.PathGame, "*", SearchOption.AllDirectories).Length == 0;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// A configured URL wins; otherwise the archive is expected as app.zip one level above the
        /// file host.
        /// </summary>
        private string GetFullInstallZipUrl()
        {
            if (!string.IsNullOrWhiteSpace(Configuration.FullInstallZipUrl))
            {
                return Configuration.FullInstallZipUrl;
            }

            return Configuration.DownloadHostName.TrimEnd('/') + "/../app.zip";
        }

        /// <summary>
        /// Returns the parent of the game folder with a trailing separator. For example,
        /// "C:\L\game\" gives "C:\L\"; a game folder at a drive root has no parent, so the
        /// application base directory is used.
        /// </summary>
        private string GetLauncherRootPath()
        {
            DirectoryInfo parent = Directory.GetParent(Configuration.PathGame.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

            if (parent != null)
            {
                return parent.FullName + Path.DirectorySeparatorChar;
            }

            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Builds requests with keep-alive, no proxy, and 120-second timeouts for both connecting
        /// and each read; it also reapplies the process-wide connection settings.
        /// </summary>
        private HttpWebRequest CreateFastRequest(string url, string method = "GET")
        {
            ServicePointManager.DefaultConnectionLimit = 128;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.UseNagleAlgorithm = false;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.UserAgent = "GarlaRia-Fast/1.0";
            request.Timeout = 120000;
            request.ReadWriteTimeout = 120000;
            request.KeepAlive = true;
            request.Proxy = null;
            request.ServicePoint.ConnectionLimit = 128;

            return request;
        }

        /// <summary>
        /// Tries HEAD first, whose ContentLength is -1 when the server sends no length. If HEAD
        /// throws, it requests byte 0 alone and reads the total after the slash in Content-Range,
        /// so "bytes 0-0/52428800" gives 52428800; an exception from this second request reaches
        /// the caller.
        /// </summary>
        private long GetRemoteFileSize(string url)
        {
            try
            {
                HttpWebRequest head = CreateFastRequest(url, "HEAD");

                using (HttpWebResponse response = (HttpWebResponse)head.GetResponse())
                {
                    return response.ContentLength;
                }
            }
            catch
            {
                HttpWebRequest get = CreateFastRequest(url, "GET");
                get.AddRange(0, 0);

                using (HttpWebResponse response = (HttpWebResponse)get.GetResponse())
                {
                    string contentRange = response.Headers["Content-Range"];

                    if (!string.IsNullOrEmpty(contentRange) && contentRange.Contains("/"))
                    {
                        long size;
                        if (long.TryParse(contentRange.Substring(contentRange.LastIndexOf('/') + 1), out size))
                        {
                            return size;
                        }
                    }

                    return response.ContentLength;
                }
            }
        }

        /// <summary>
        /// Downloads the full archive next to the game folder, then unpacks it over the folder,
        /// with up to 10 attempts. Finished or partial files from earlier attempts are reused
        /// before anything new is fetched.
        /// </summary>
        private bool DownloadFullInstallZip()
        {
            const int connectionCount = FULL_ZIP_CONNECTIONS;

            string zipUrl = GetFullInstallZipUrl();

            string launcherRoot = GetLauncherRootPath();
            string zipPath = Path.Combine(launcherRoot, "app.zip");
            string tempZip = zipPath + ".download";

            Directory.CreateDirectory(launcherRoot);

            // A size of zero or less means unknown; the checks below then accept any existing
            // archive as complete.
            long remoteSize = GetRemoteFileSize(zipUrl);
            long totalSize = remoteSize;

            Size = totalSize;
            SizeAlreadyDownloaded = 0;
            FilesDownloaded = 0;

            DownloadStarting?.Invoke(1, null);

            for (int attempt = 1; attempt <= 10; attempt++)
            {
                try
                {
                    // A finished app.zip from an earlier run that failed during extraction is
                    // extracted again without downloading.
                    if (File.Exists(zipPath) && (totalSize <= 0 || new FileInfo(zipPath).Length == totalSize))
                    {
                        SizeAlreadyDownloaded = totalSize;
                        ExtractFullInstallZip(zipPath);
                        SafeDelete(zipPath);
                        CleanupZipParts(tempZip, connectionCount);
                        DownloadProgressChanged?.Invoke(this, null);
                        return true;
                    }

                    // A finished temporary file is renamed and extracted directly, which covers a
                    // failure between download and rename.
                    if (File.Exists(tempZip) && (totalSize <= 0 || new FileInfo(tempZip).Length == totalSize))
                    {
                        SafeDelete(zipPath);
                        File.Move(tempZip, zipPath);
                        ExtractFullInstallZip(zipPath);
                        SafeDelete(zipPath);
                        CleanupZipParts(tempZip, connectionCount);
                        DownloadProgressChanged?.Invoke(this, null);
                        return true;
                    }

                    // Part files left by earlier attempts are resumed inside the ranged download.
                    if (DownloadZipWithParallelRanges(zipUrl, tempZip, totalSize))
                    {
                        SafeDelete(zipPath);
                        File.Move(tempZip, zipPath);
                        ExtractFullInstallZip(zipPath);
                        SafeDelete(zipPath);
                        SafeDelete(tempZip);
                        CleanupZipParts(tempZip, connectionCount);
                        SizeAlreadyDownloaded = totalSize;
                        DownloadProgressChanged?.Invoke(this, null);
                        return true;
                    }
                }
                catch
                {
                    // Removes an app.zip of the wrong length so the next attempt does not trust
                    // it, then waits 1 s, 2 s and so on, up to 10 s, before retrying.
                    if (File.Exists(zipPath) && totalSize > 0 && new FileInfo(zipPath).Length != totalSize)
                    {
                        SafeDelete(zipPath);
                    }

                    Thread.Sleep(Math.Min(1000 * attempt, 10000));
                }
            }

            // After 10 failed attempts, Run skips writing the version, so the next launch tries
            // again.
            return false;
        }

        private void SafeDeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch
            {
            }
        }

        

        /// <summary>
        /// Asks for byte 0 alone; only a 206 reply counts as range support, and any error means no
        /// support.
        /// </summary>
        private bool ServerSupportsRange(string url)
        {
            try
            {
                HttpWebRequest request = CreateFastRequest(url, "GET");
                request.AddRange(0, 0);

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.PartialContent;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Splits the file into byte ranges fetched on separate threads into ".partN" files,
        /// reports progress every 500 ms, then joins the parts into tempZip. progressBase and
        /// progressTotal let a caller show this file as a slice of a larger total.
        /// </summary>
        private bool DownloadZipWithParallelRanges(string url, string tempZip, long remoteSize, long progressBase = 0, long progressTotal = 0, bool reportAssembly = true)
        {
            // Without a known size or range support, the download falls back to one resumable
            // stream.
            if (remoteSize <= 0 || !ServerSupportsRange(url))
            {
                return DownloadZipSingleConnectionResume(url, tempZip, remoteSize);
            }

            if (File.Exists(tempZip) && new FileInfo(tempZip).Length == remoteSize)
            {
                return true;
            }

            // An incomplete joined file is discarded; progress lives in the part files, not in
            // tempZip.
            if (File.Exists(tempZip))
            {
                File.Delete(tempZip);
            }

            // Keeps each part at 8 MiB or more. For example, 100 MiB gives 6.25 MiB per part
            // across 16 connections, so the count drops to 12; anything under 8 MiB uses one
            // connection.
            int connectionCount = FULL_ZIP_CONNECTIONS;

            const long minPartSize = 8L * 1024 * 1024;
            if (remoteSize / connectionCount < minPartSize)
            {
                connectionCount = Math.Max(1, (int)(remoteSize / minPartSize));
            }

            connectionCount = Math.Max(1, Math.Min(FULL_ZIP_CONNECTIONS, connectionCount));

            // Rounds up so the parts cover every byte. For example, 10 bytes over 3 parts gives
            // size 4 and ranges 0-3, 4-7 and 8-9, with the last end clamped to remoteSize - 1.
            long partSize = (long)Math.Ceiling((double)remoteSize / connectionCount);

            long[] partProgress = new long[connectionCount];
            long[] partExpected = new long[connectionCount];
            Thread[] threads = new Thread[connectionCount];
            Exception firstError = null;
            object errorLock = new object();

            CountdownEvent done = new CountdownEvent(connectionCount);

            for (int i = 0; i < connectionCount; i++)
            {
                int partIndex = i;
                long start = partIndex * partSize;
                long end = Math.Min(remoteSize - 1, start + partSize - 1);
                string partPath = tempZip + ".part" + partIndex;

                long expected = end - start + 1;
                partExpected[partIndex] = expected;
                long existing = 0;

                // A part longer than its range comes from a different split and is deleted; a
                // shorter one is kept for DownloadZipPart to resume.
                if (File.Exists(partPath))
                {
                    existing = new FileInfo(partPath).Length;

                    if (existing > expected)
                    {
                        File.Delete(partPath);
                        existing = 0;
                    }
                }

                partProgress[partIndex] = existing;

                // The loop values are copied into locals, so each thread gets its own range and
                // part index rather than the loop variable.
                threads[partIndex] = new Thread(() =>
                {
                    try
                    {
                        DownloadZipPart(url, partPath, start, end, partIndex, partProgress);
                    }
                    catch (Exception ex)
                    {
                        // Keeps only the first failure; later ones are dropped, and the other
                        // threads continue until they finish.
                        lock (errorLock)
                        {
                            if (firstError == null)
                            {
                                firstError = ex;
                            }
                        }
                    }
                    finally
                    {
                        // Signals in finally, so the wait below ends even when a part throws.
                        done.Signal();
                    }
                });

                threads[partIndex].IsBackground = true;
                threads[partIndex].Start();
            }

            Stopwatch speedWatch = Stopwatch.StartNew();
            long lastTotal = Sum(partProgress);

            // Wakes every 500 ms to publish progress until all threads have signalled.
            while (!done.Wait(500))
            {
                long total = Sum(partProgress);

                if (total > remoteSize)
                {
                    total = remoteSize;
                }

                // Shows progress against the caller's grand total when one is given. For example,
                // base 40 MB, total 100 MB and 10 MB done here reports 50 MB.
                long pack_total = progressTotal > 0 ? progressTotal : remoteSize;
                long pack_current = Math.Min(pack_total, progressBase + total);
                SizeAlreadyDownloaded = pack_current;

                double seconds = Math.Max(speedWatch.Elapsed.TotalSeconds, 0.001);
                // KB per second since the previous tick, measured by a stopwatch restarted on each
                // tick.
                long speed = (long)(((total - lastTotal) / 1024.0) / seconds);

                if (speed < 0)
                {
                    speed = 0;
                }

                int percent = pack_total <= 0 ? 0 : (int)Math.Min(99, (pack_current * 100) / pack_total);

                DownloadSpeedChanged?.Invoke(
                    new List<string>
                    {
                        pack_total.ToString(),
                        percent.ToString(),
                        speed.ToString(),
                        pack_current.ToString()
                    },
                    null);

                lastTotal = total;
                speedWatch.Restart();
            }

            done.Dispose();

            // Rethrows the first part failure after every thread has ended; the part files stay on
            // disk so the next attempt can resume.
            if (firstError != null)
            {
                throw firstError;
            }

            // Every part must exist at exactly its planned length before the parts are joined.
            ValidateZipParts(tempZip, connectionCount, partExpected);

            long downloadedTotal = Sum(partProgress);

            if (downloadedTotal != remoteSize)
            {
                throw new IOException("Téléchargement incomplet: " + downloadedTotal + " / " + remoteSize + " octets.");
            }

            // Publishes the finished byte count within the caller's total before assembly starts.
            SizeAlreadyDownloaded = progressTotal > 0 ? Math.Min(progressTotal, progressBase + downloadedTotal) : downloadedTotal;
            CombineZipParts(tempZip, connectionCount, remoteSize, reportAssembly);

            if (!File.Exists(tempZip) || new FileInfo(tempZip).Length != remoteSize)
            {
                throw new IOException("app.zip reconstruit invalide.");
            }

            // Sends a final event with speed 0. For a pack in the middle of a larger total, the
            // percent stays proportional; otherwise it is 100.
            DownloadSpeedChanged?.Invoke(
                new List<string>
                {
                    (progressTotal > 0 ? progressTotal : remoteSize).ToString(),
                    (progressTotal > 0 && progressBase + remoteSize < progressTotal ? ((progressBase + remoteSize) * 100 / progressTotal).ToString() : "100"),
                    "0",
                    (progressTotal > 0 ? Math.Min(progressTotal, progressBase + remoteSize) : remoteSize).ToString()
                },
                null);

            return true;
        }

        /// <summary>
        /// Throws on the first missing or short part, naming the file and its actual and expected
        /// byte counts.
        /// </summary>
        private void ValidateZipParts(string tempZip, int connectionCount, long[] partExpected)
        {
            for (int i = 0; i < connectionCount; i++)
            {
                string partPath = tempZip + ".part" + i;

                if (!File.Exists(partPath))
                {
                    throw new IOException("Morceau manquant: " + partPath);
                }

                long actual = new FileInfo(partPath).Length;

                if (actual != partExpected[i])
                {
                    throw new IOException("Morceau incomplet: " + partPath + " (" + actual + " / " + partExpected[i] + ")");
                }
            }
        }

        /// <summary>
        /// The maximum number of ranged connections, and the buffer size used for every network and
        /// file copy in this class.
        /// </summary>
        private const int FULL_ZIP_CONNECTIONS = 16;
        private const int FULL_ZIP_BUFFER_SIZE = 2 * 1024 * 1024;

        

        /// <summary>
        /// Fetches the missing tail of one byte range and appends it to its part file, keeping
        /// partProgress current for the progress loop.
        /// </summary>
        private void DownloadZipPart(string url, string partPath, long start, long end, int partIndex, long[] partProgress)
        {
            long expected = end - start + 1;
            long existing = 0;

            if (File.Exists(partPath))
            {
                existing = new FileInfo(partPath).Length;

                // A part that is already complete is marked in partProgress and skipped without
                // any request.
                if (existing == expected)
                {
                    partProgress[partIndex] = existing;
                    return;
                }
            }

            // Resumes after the bytes already on disk. For example, range 1000-1999 with 200 bytes
            // saved requests 1200-1999.
            long requestStart = start + existing;

            if (requestStart > end)
            {
                return;
            }

            HttpWebRequest request = CreateFastRequest(url, "GET");
            request.AddRange(requestStart, end);

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // A 200 reply would carry the whole file, which would corrupt the part, so
                // anything other than 206 fails this part.
                if (response.StatusCode != HttpStatusCode.PartialContent)
                {
                    throw new IOException("Le serveur n'a pas renvoyé 206 PartialContent pour Range HTTP.");
                }

                using (Stream stream = response.GetResponseStream())
                using (FileStream output = new FileStream(partPath, FileMode.Append, FileAccess.Write, FileShare.Read, FULL_ZIP_BUFFER_SIZE))
                {
                    byte[] buffer = new byte[FULL_ZIP_BUFFER_SIZE];
                    int read;

                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);

                        existing += read;
                        // Each thread writes only its own slot; Sum reads the slots with
                        // Interlocked.Read so the progress loop never sees a torn 64-bit value.
                        partProgress[partIndex] = existing;
                    }
                }
            }

            // A connection that closes early leaves a short part and throws; the saved bytes are
            // still resumed next time.
            if (new FileInfo(partPath).Length != expected)
            {
                throw new IOException("Morceau incomplet: " + partPath);
            }
        }

        /// <summary>
        /// Streams the whole file over one connection, resuming from the bytes already in tempZip
        /// when the server honours the range.
        /// </summary>
        private bool DownloadZipSingleConnectionResume(string url, string tempZip, long remoteSize)
        {
            long existing = 0;

            if (File.Exists(tempZip))
            {
                existing = new FileInfo(tempZip).Length;

                // A temporary file longer than the remote size cannot be a prefix of it, so the
                // download starts over.
                if (remoteSize > 0 && existing > remoteSize)
                {
                    File.Delete(tempZip);
                    existing = 0;
                }
            }

            SizeAlreadyDownloaded = existing;

            HttpWebRequest request = CreateFastRequest(url, "GET");

            if (existing > 0)
            {
                request.AddRange(existing);
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // A 200 reply to a ranged request carries the whole body, so appending it would
                // duplicate data.
                if (existing > 0 && response.StatusCode == HttpStatusCode.OK)
                {
                    // Serveur ou CDN sans reprise : on repart à zéro.
                    File.Delete(tempZip);
                    existing = 0;
                    SizeAlreadyDownloaded = 0;
                }

                FileMode mode = existing > 0 ? FileMode.Append : FileMode.Create;

                using (Stream stream = response.GetResponseStream())
                using (FileStream output = new FileStream(tempZip, mode, FileAccess.Write, FileShare.Read, FULL_ZIP_BUFFER_SIZE))
                {
                    byte[] buffer = new byte[FULL_ZIP_BUFFER_SIZE];
                    int read;

                    long current = existing;
                    long lastWrite = current;
                    Stopwatch speedWatch = Stopwatch.StartNew();
                    DateTime lastVisualTick = DateTime.Now;

                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        current += read;
                        SizeAlreadyDownloaded = current;

                        // Publishes at most every 500 ms so the UI is not flooded with an event
                        // for each 2 MiB buffer.
                        if ((DateTime.Now - lastVisualTick).TotalMilliseconds >= 500)
                        {
                            double seconds = Math.Max(speedWatch.Elapsed.TotalSeconds, 0.001);
                            long speed = (long)(((current - lastWrite) / 1024.0) / seconds);
                            int percent = remoteSize <= 0 ? 0 : (int)Math.Min(100, (current * 100) / remoteSize);

                            DownloadSpeedChanged?.Invoke(
                                new List<string>
                                {
                                    remoteSize.ToString(),
                                    (Math.Min(99, percent)).ToString(),
                                    speed.ToString(),
                                    current.ToString()
                                },
                                null);

                            lastWrite = current;
                            lastVisualTick = DateTime.Now;
                            speedWatch.Restart();
                        }
                    }
                }
            }

            // With an unknown size, any existing file counts as success; otherwise the length must
            // match exactly.
            return File.Exists(tempZip) && (remoteSize <= 0 || new FileInfo(tempZip).Length == remoteSize);
        }

        /// <summary>
        /// Adds the per-part counters using atomic 64-bit reads, since other threads update the
        /// array at the same time.
        /// </summary>
        private long Sum(long[] values)
        {
            long total = 0;

            for (int i = 0; i < values.Length; i++)
            {
                total += Interlocked.Read(ref values[i]);
            }

            return total;
        }

        /// <summary>
        /// Joins the parts in index order into a new tempZip, checks the total length, and deletes
        /// the parts only after that check passes.
        /// </summary>
        private void CombineZipParts(string tempZip, int connectionCount, long remoteSize, bool reportAssembly)
        {
            if (File.Exists(tempZip))
            {
                File.Delete(tempZip);
            }

            long current = 0;
            DateTime lastVisualTick = DateTime.MinValue;

            // CreateNew works because any existing file was deleted just above; it would throw if
            // one appeared in between.
            using (FileStream output = new FileStream(tempZip, FileMode.CreateNew, FileAccess.Write, FileShare.None, FULL_ZIP_BUFFER_SIZE))
            {
                byte[] buffer = new byte[FULL_ZIP_BUFFER_SIZE];

                for (int i = 0; i < connectionCount; i++)
                {
                    string partPath = tempZip + ".part" + i;

                    using (FileStream input = new FileStream(partPath, FileMode.Open, FileAccess.Read, FileShare.Read, FULL_ZIP_BUFFER_SIZE))
                    {
                        int read;

                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            current += read;

                            // lastVisualTick starts at MinValue, so the first buffer always
                            // reports, and later reports come at most every 150 ms.
                            if ((DateTime.Now - lastVisualTick).TotalMilliseconds >= 150)
                            {
                                int percent = remoteSize <= 0 ? 0 : (int)Math.Min(100, (current * 100) / remoteSize);

                                if (reportAssembly)
                                {
                                    CheckFileChanged?.Invoke(
                                        new List<string> { "Assemblage du fichier", percent + " %" },
                                        null);
                                }

                                lastVisualTick = DateTime.Now;
                            }
                        }
                    }
                }
            }

            if (reportAssembly)
            {
                CheckFileChanged?.Invoke(
                    new List<string> { "Assemblage du fichier", "100 %" },
                    null);
            }

            // The part files are kept when the joined length is wrong, so they can still be
            // checked or resumed.
            if (new FileInfo(tempZip).Length != remoteSize)
            {
                throw new IOException("app.zip reconstruit invalide.");
            }

            CleanupZipParts(tempZip, connectionCount);
        }

        /// <summary>
        /// Extracts the archive into a scratch folder, then replaces the whole game folder with it.
        /// The scratch folder is removed on success or failure.
        /// </summary>
        private void ExtractFullInstallZip(string zipPath)
        {
            string launcherRoot = GetLauncherRootPath();
            string extractRoot = Path.Combine(launcherRoot, "__app_extract");
            string gamePath = Configuration.PathGame.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // Clears scratch output from an interrupted earlier run so old files do not mix into
            // the new install.
            if (Directory.Exists(extractRoot))
            {
                Directory.Delete(extractRoot, true);
            }

            Directory.CreateDirectory(extractRoot);

            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    List<ZipArchiveEntry> entries = archive.Entries.Where(x => !string.IsNullOrEmpty(x.Name)).ToList();
                    int total = Math.Max(1, entries.Count);
                    int current = 0;
                    DateTime lastVisualTick = DateTime.MinValue;

                    CheckFileChanged?.Invoke(new List<string> { "Extraction des fichiers", string.Format("0/{0} - 0 %", total) }, null);

                    foreach (ZipArchiveEntry entry in entries)
                    {
                        // Rejects any entry that would resolve outside the scratch folder, such as
                        // one containing "..".
                        string destination = Path.GetFullPath(Path.Combine(extractRoot, entry.FullName));
                        string fullExtract = Path.GetFullPath(extractRoot);

                        if (!destination.StartsWith(fullExtract, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new IOException("Zip invalide: chemin dangereux.");
                        }

                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                        entry.ExtractToFile(destination, true);
                        current++;

                        int percent = (int)Math.Min(100, (100.0 / total) * current);

                        // Reports at most every 80 ms, but always on the last entry so the count
                        // reaches total/total.
                        if ((DateTime.Now - lastVisualTick).TotalMilliseconds >= 80 || current == total)
                        {
                            CheckFileChanged?.Invoke(
                                new List<string> { "Extraction des fichiers", string.Format("{0}/{1} - {2} %", current, total, percent) },
                                null);
                            lastVisualTick = DateTime.Now;
                        }
                    }
                }

                CheckFileChanged?.Invoke(new List<string> { "Finalisation", "0 %" }, null);

                // The existing game folder is deleted completely, including files that are not in
                // the archive, before the new content is moved in.
                if (Directory.Exists(gamePath))
                {
                    Directory.Delete(gamePath, true);
                }

                // An archive with a top-level "app" folder has that folder moved into place as the
                // game folder; otherwise the scratch folder's whole contents are moved.
                string source = Path.Combine(extractRoot, "app");

                if (Directory.Exists(source))
                {
                    Directory.Move(source, gamePath);
                    CheckFileChanged?.Invoke(new List<string> { "Finalisation", "100 %" }, null);
                    return;
                }

                Directory.CreateDirectory(gamePath);
                CopyDirectory(extractRoot, gamePath);
                CheckFileChanged?.Invoke(new List<string> { "Finalisation", "100 %" }, null);
            }
            finally
            {
                if (Directory.Exists(extractRoot))
                {
                    Directory.Delete(extractRoot, true);
                }
            }
        }

        /// <summary>
        /// Moves, rather than copies, every file and subfolder from the source into the
        /// destination, replacing any item with the same name. The source is left empty.
        /// </summary>
        private static void CopyDirectory(string sourceDir, string destDir)
        {
            Directory.CreateDirectory(destDir);

            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string dest = Path.Combine(destDir, Path.GetFileName(file));

                if (File.Exists(dest))
                {
                    File.Delete(dest);
                }

                File.Move(file, dest);
            }

            foreach (string dir in Directory.GetDirectories(sourceDir))
            {
                string dest = Path.Combine(destDir, Path.GetFileName(dir));

                if (Directory.Exists(dest))
                {
                    Directory.Delete(dest, true);
                }

                Directory.Move(dir, dest);
            }
        }

        /// <summary>
        /// Deletes the file if present and ignores any error, so cleanup never stops a download
        /// that has otherwise finished.
        /// </summary>
        private static void SafeDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes ".part0" up to ".part(count-1)"; parts numbered at or beyond count are not
        /// touched.
        /// </summary>
        private static void CleanupZipParts(string tempZip, int count)
        {
            for (int i = 0; i < count; i++)
            {
                SafeDelete(tempZip + ".part" + i);
            }
        }

        /// <summary>
        /// Parses a listing of entries separated by "|", each "relativePath=size=md5", and returns
        /// files whose size and MD5 don't both match, every entry's local path, and the number of
        /// matching files. An update goes straight to GetFilesMissing.
        /// </summary>
        private Tuple<FileGame[], string[],int> GetFiles(bool IsUptade)
        {
            string filesChecksum = string.Empty;
            if (IsUptade)
            {
                return GetFilesMissing(isUpdate: true);
            }
            using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
                filesChecksum = wc.DownloadString(Configuration.ChecksumHostName);
            List<FileGame> urls = new List<FileGame>();
            string[] parts = filesChecksum.Split('|');
            int download = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                // An empty listing splits into one empty entry, so this stops before parsing and
                // returns no files.
                if (filesChecksum.Equals(""))
                {
                    break;
                }
                var columns = parts[i].Split('=');
                string fileRelativePath = columns[0];
                // The relative path is appended to PathGame as is, so PathGame must end with a
                // separator, or each entry must start with one, for the path to land inside the
                // folder.
                string path = Configuration.PathGame + fileRelativePath;
                if (!IsInsideFolder(Configuration.PathGame, path))
                {
                    throw new IOException("Chemin de fichier invalide: " + fileRelativePath);
                }
                // The array is rewritten with local paths and returned as Item2; its length is the
                // count DownloadStarting reports.
                parts[i] = path;
                if (IsUptade)
                {
                    Size += long.Parse(columns[1]);
                }
                else if (File.Exists(path))
                {
                    long fileSize = new FileInfo(path).Length;
                    string md5hash = string.Empty;
                    using (var md5 = MD5.Create())
                    using (var store = File.OpenRead(path))
                    {
                        md5hash = BitConverter.ToString(md5.ComputeHash(store)).Replace("-", string.Empty).ToLowerInvariant();

                        // A file is kept only if both the size text and the lower-case MD5 match
                        // the listing exactly; either mismatch queues it for download.
                        if (columns[1] == fileSize.ToString() && md5hash == columns[2])
                        {
                            // Already-correct bytes are credited up front, so progress for a
                            // repair starts partway.
                            SizeAlreadyDownloaded += long.Parse(columns[1]);
                            download++;
                            continue;
                        }
                    }
                }

                // The file URL is the host with the relative path appended, backslashes turned
                // into forward slashes.
                Uri uri = new Uri(Configuration.DownloadHostName + fileRelativePath.Replace(@"\", "/"));

                // Entries without a third column get an empty MD5.
                urls.Add(new FileGame { PathRemote = uri, PathLocal = path, Size = long.Parse(columns[1]), RelativePath = fileRelativePath.Replace(@"\", "/"), Md5 = columns.Length > 2 ? columns[2] : string.Empty });
            }
            return Tuple.Create(urls.ToArray(), parts, download);
        }

        /// <summary>
        /// Hashes every listed file and returns those whose MD5 does not match, or that are absent,
        /// with Size set to their combined declared size. Item2 holds one size string per missing
        /// file, and Item3 is always 0.
        /// </summary>
        private Tuple<FileGame[], string[], int> GetFilesMissing(bool isUpdate = false)
        {
            SizeAlreadyDownloaded = 0;
            Size = 0;
            string filesChecksum = string.Empty;
            using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
                filesChecksum = wc.DownloadString(Configuration.ChecksumHostName);
            List<FileGame> urls = new List<FileGame>();
            string[] parts = filesChecksum.Split('|');
            int fileCountVerif = parts.Length;
            List<string> checksum = new List<string>();
            for (int i = 0; i < parts.Length; i++)
            {
                // Unlike GetFiles, every entry here must have three columns, because the MD5
                // column is read for every entry.
                var columns = parts[i].Split('=');
                string fileRelativePath = columns[0];
                string md5 = columns[2];
                string pathLocal = Configuration.PathGame + fileRelativePath;
                if (!IsInsideFolder(Configuration.PathGame, pathLocal))
                {
                    throw new IOException("Chemin de fichier invalide: " + fileRelativePath);
                }
                parts[i] = pathLocal;
                if (isUpdate)
                {
                    // Reports progress before each file is hashed. For example, entry 50 of 200
                    // shows 25 percent, so the last entry shows just under 100.
                    CheckFileChanged?.Invoke(new List<string> { "Calcul des modifications de la mise à jour", string.Format(" {0}/{1}  -  {2} %", i, fileCountVerif, (int)((100.0 / fileCountVerif) * (i)) ) }, null);
                }
                else
                {
                    CheckFileChanged?.Invoke(new List<string> { "Vérification des fichiers en cours", string.Format(" {0}/{1}  -  {2} %", i, fileCountVerif, (int)((100.0 / fileCountVerif) * (i))) }, null);
                }
                if (File.Exists(pathLocal))
                {
                    using (var md5hasher = MD5.Create())
                    using (var store = File.OpenRead(pathLocal))
                    {
                        var hash = md5hasher.ComputeHash(store);
                        // Compares MD5 without regard to case and ignores file size, so a
                        // same-hash file is kept whatever its length.
                        if (md5.ToLowerInvariant() == BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant())
                        {
                            continue;
                        }
                    }
                }
                // Only mismatched files add to Size, so progress totals cover just what will be
                // downloaded.
                Size += long.Parse(columns[1]);
                checksum.Add(columns[1]);
                urls.Add(new FileGame { PathRemote = new Uri(Configuration.DownloadHostName + fileRelativePath.Replace(@"\", "/")), RelativePath = fileRelativePath.Replace(@"\", "/"), Md5 = md5, PathLocal = pathLocal, Size = long.Parse(columns[1]) });
            }
            return Tuple.Create(urls.ToArray(), checksum.ToArray(), 0);
        }

        /// <summary>
        /// Forwards a timer tick to DownloadSpeedChanged, passing the timer as sender rather than
        /// the four-value list the other raisers send.
        /// </summary>
        public void SpeedStatsTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            DownloadSpeedChanged?.Invoke(sender, null);
        }

        /// <summary>
        /// Lets outside code raise DownloadCompleted.
        /// </summary>
        public void RaiseEventCompleted()
        {
            DownloadCompleted?.Invoke(this, null);
        }
    }
}
