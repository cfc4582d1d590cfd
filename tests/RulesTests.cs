/*
 * Exercises parts of the launcher one at a time: repair from a checksum list, FileDownloader's
 * size check and the maintenance probe. It also covers progress-text parsing and the hash and JSON
 * helpers. Repair and download run without a window, against file: URIs or the file host. The
 * probe answers from a local HttpListener with a chosen status, and the parsing reaches private
 * Form1 methods through Launcher.Call on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GarlaRia;
using GarlaRia.Controls;
using GarlaRia.Helpers;
using GarlaRia.Models;
using GarlaRia.Services;
using Xunit;

/// <summary>The rules that the jobs rest on, and the helpers (job 19).</summary>
public class RulesTests
{
    static string TempFolder(string name)
    {
        var folder = Path.Combine(Path.GetTempPath(), "pelvatra-" + name) + Path.DirectorySeparatorChar;
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void RepairRefusesPathsOutsideTheGameReadsLargeSizesAndFailsOnAFileNotServed()
    {
        var root = TempFolder("checksums");
        // Each call writes a checksum list at root and returns a service whose checksum and
        // download hosts are file: URIs; served/ is never created, so any file the repair must
        // fetch cannot be found.
        Func<string, DownloaderService> repairer = checksums =>
        {
            File.WriteAllText(root + "checksumMd5.ch", checksums);
            return new DownloaderService(new DownloaderConfiguration
            {
                ChecksumHostName = new Uri(root + "checksumMd5.ch").AbsoluteUri,
                DownloadHostName = new Uri(root + "served/").AbsoluteUri,
                PathGame = root + @"launcher\app\",
                PathVersion = root + "version.info",
            });
        };
        // Each checksum line holds a relative path, a size and a hash separated by '='. This path
        // climbs from launcher\app\ up to root, and the repair must throw before writing there.
        var refused = Assert.Throws<IOException>(() => repairer(@"..\..\evil.txt=4=d41d8cd98f00b204e9800998ecf8427e").Reparer(1));
        Assert.Contains("Chemin de fichier invalide", refused.Message);
        Assert.False(File.Exists(root + "evil.txt"));

        // A size above 2 GB is read; nothing serves the file, so the repair fails.
        var large = repairer(@"data\world.d2p=3000000000=d41d8cd98f00b204e9800998ecf8427e");
        Assert.Throws<IOException>(() => large.Reparer(1));
        Assert.Equal(3000000000L, large.Size);
        Assert.False(File.Exists(root + "version.info"));
    }

    [Fact]
    public void DownloadOfAnotherSizeFailsAndKeepsTheOldFile()
    {
        var local = TempFolder("size") + "i18n_fr.d2i";
        var served = File.ReadAllBytes(Path.Combine(Launcher.ReleaseApp("release1"), "lang", "i18n_fr.d2i"));
        // Downloads the release's i18n_fr.d2i with a given expected size and waits for the handle
        // that Download signals when it ends. The stall timer is stopped afterwards so it does not
        // keep running past the check.
        Func<long, FileDownloader> download = size =>
        {
            var downloader = new FileDownloader();
            using (var finished = new AutoResetEvent(false))
            {
                downloader.Download(finished, new FileGame
                {
                    PathRemote = new Uri(Launcher.Url("release1") + "PelvatraRetroClient/app/lang/i18n_fr.d2i"),
                    PathLocal = local,
                    Size = size,
                }, new DownloaderService(new DownloaderConfiguration()));
                Assert.True(finished.WaitOne(20000));
            }
            downloader.StallTimer.Stop();
            return downloader;
        };
        File.WriteAllText(local, "old");

        // One byte short of the served length: the download fails, the old file stays as it was
        // and no .download file is left behind.
        var failed = download(served.Length - 1);
        Assert.True(failed.DownLoadFailed);
        Assert.Equal("old", File.ReadAllText(local));
        Assert.False(File.Exists(local + ".download"));

        var done = download(served.Length);
        Assert.True(done.IsDownLoaded);
        Assert.Equal(served, File.ReadAllBytes(local));
    }

    [Fact]
    public void NotFoundMeansNoMaintenanceWhile200204401And403MeanMaintenance()
    {
        // Binding port 0 lets the system pick a free port, which is then released and handed to
        // HttpListener.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + port + "/");
        http.Start();
        new Thread(() =>
        {
            try
            {
                // The loop ends when http.Stop makes GetContext throw, which the empty catch
                // absorbs.
                while (true)
                {
                    var context = http.GetContext();
                    // The status code is the first path segment, so a host ending in /404/ answers
                    // 404.
                    context.Response.StatusCode = int.Parse(context.Request.Url.AbsolutePath.Split('/')[1]);
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();

        Launcher.Prepare();
        using (var launcher = new Launcher().Checked())
        {
            Func<string, bool> maintenance = host =>
            {
                // The form's LinkHost field is set directly, so the probe uses the new host
                // without reopening the window.
                typeof(Form1).GetField("LinkHost", Launcher.Any).SetValue(launcher.Form, host);
                return (bool)launcher.Call("IsLauncherInMaintenance");
            };
            foreach (var code in new[] { 200, 204, 401, 403 })
                Assert.True(maintenance("http://127.0.0.1:" + port + "/" + code + "/"), code.ToString());
            Assert.False(maintenance("http://127.0.0.1:" + port + "/404/"));
            Assert.False(maintenance("http://127.0.0.1:" + port + "/500/"));
            // A host that cannot be reached counts as not in maintenance, like 404 and 500.
            Assert.False(maintenance("http://127.0.0.1:9/"));
        }
        http.Stop();
    }

    [Fact]
    public void ProgressPhasesAndPercentagesAreReadFromTheDownloaderTexts()
    {
        Launcher.Prepare();
        using (var launcher = new Launcher().Checked())
        {
            Func<string, object> percent = detail => launcher.Call("ExtractPercentFromProgressDetail", detail);
            // When a percent sign is present, its number wins over the fraction before it.
            Assert.Equal(42, percent(" 3/7  -  42 %"));
            // Without a percent sign the fraction is used: 12 / 40 gives 30; a value above 100 is
            // capped and text with no digits gives 0.
            Assert.Equal(30, percent("Fichier 12 / 40"));
            Assert.Equal(100, percent("150 %"));
            Assert.Equal(0, percent("aucun chiffre"));

            Func<string, object> key = phase => launcher.Call("NormalizeProgressKey", phase);
            // Phase texts in French, English and Spanish map to one key each; an unknown text
            // comes back unchanged.
            Assert.Equal("CALCULATE", key("Calcul des modifications de la mise à jour"));
            Assert.Equal("CHECK", key("Checking files"));
            Assert.Equal("DOWNLOAD", key("Descargando archivos"));
            Assert.Equal("BUILD", key("Assemblage du fichier"));
            Assert.Equal("EXTRACT", key("Extraction des fichiers"));
            Assert.Equal("FINALIZE", key("Finalisation"));
            Assert.Equal("Autre", key("Autre"));

            // Phases only move forward, and finalisation is not shown.
            Action<string, string> report = (phase, detail) => launcher.Call("Downloader_CheckFileChanged", new List<string> { phase, detail }, null);
            var bar = launcher.Get<System.Windows.Forms.Control>("downloadProgressBar");
            Func<object> progress = () => bar.GetType().GetProperty("Progress").GetValue(bar);
            report("Extraction des fichiers", "1/2 - 50 %");
            // The bar shows the phase and detail joined by a bullet, and its progress comes from
            // the detail's percentage.
            Assert.Equal("Extraction des fichiers • 1/2 - 50 %", launcher.Ui(() => bar.Text));
            Assert.Equal(50, progress());
            report("Vérification des fichiers en cours", " 1/7  -  14 %");
            report("Finalisation", "100 %");
            // The check report came after extraction and the finalisation report is never shown,
            // so the bar still holds the extraction values.
            Assert.Equal("Extraction des fichiers • 1/2 - 50 %", launcher.Ui(() => bar.Text));
            Assert.Equal(50, progress());
        }
    }

    [Fact]
    public void HasherGivesLowercaseSha1AndJsonHelperReadsJson()
    {
        var file = TempFolder("hash") + "abc.txt";
        File.WriteAllText(file, "abc");
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Hasher.GenerateHash(file));
        // A file that another process holds open for reading only.
        using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Hasher.GenerateHash(file));

        var read = JsonHelper.Deserialize<Dictionary<string, object>>("{\"version\": 2, \"name\": \"Pelvatra\"}");
        // Numbers come back as int and strings as string; malformed text throws ArgumentException.
        Assert.Equal(2, read["version"]);
        Assert.Equal("Pelvatra", read["name"]);
        Assert.Throws<ArgumentException>(() => JsonHelper.Deserialize<Dictionary<string, object>>("{not json"));
    }
}
