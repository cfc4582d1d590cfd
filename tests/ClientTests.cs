using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>Install (job 4), Update (5), Repair (6) and Play (8) against the file-host stand-in.</summary>
public class ClientTests
{
    /// <summary>
    /// Returns the request log lines after the first from, with doubled slashes collapsed, so a URL
    /// joined with an extra slash still matches the paths asserted below.
    /// </summary>
    static string[] Requests(int from)
    {
        return File.ReadAllLines(Environment.GetEnvironmentVariable("FILE_HOST_LOG")).Skip(from).Select(r => r.Replace("//", "/")).ToArray();
    }

    static string Version()
    {
        return File.ReadAllText(Path.Combine(Launcher.Folder, "version.info"));
    }

    static void WaitForPlay(Launcher launcher)
    {
        // ActionButton uses SingleOrDefault, so this throws if more than one action button is
        // visible at once; 120 s leaves time for a full download.
        Launcher.WaitFor(() => launcher.ActionButton() == "pictureBoxJouer" && launcher.Form.Task_State == Pelvatra.State.Done, 120, "Play");
    }

    [Fact]
    public void InstallFetchesAppZipThenPlayAppears()
    {
        Launcher.Prepare();
        int from = Requests(0).Length;
        using (var launcher = new Launcher("release1").Checked())
        {
            launcher.Click("pictureBoxInstaller");
            WaitForPlay(launcher);
        }
        Launcher.AssertInstalled("release1");
        Assert.Equal("1", Version());
        // A 206 (partial content) status shows the zip came back as a ranged response.
        Assert.Contains(Requests(from), r => r.Contains("GET /release1/PelvatraRetroClient/app.zip") && r.Contains(" 206 "));
        // The install must come from the archive, never file by file from app/, and the archive
        // must be gone afterwards.
        Assert.DoesNotContain(Requests(from), r => r.Contains("/PelvatraRetroClient/app/"));
        Assert.False(File.Exists(Path.Combine(Launcher.Folder, "app.zip")));
    }

    [Fact]
    public void PlayStartsTheClient()
    {
        Launcher.Prepare("release1", "1");
        using (var launcher = new Launcher("release1").Checked())
        {
            launcher.Click("pictureBoxJouer");
            var log = Path.Combine(Launcher.App, "started.log");
            Launcher.WaitFor(() => File.Exists(log), 20, "client start");
            Assert.Contains("PelvatraRetro", File.ReadAllText(log));
        }
    }

    [Fact]
    public void CtrlNumPadStartsThatManyClientsAndNoneWithoutTheClient()
    {
        Launcher.Prepare("release1", "1");
        var client = Path.Combine(Launcher.App, "Dofus.exe");
        var log = Path.Combine(Launcher.App, "started.log");
        using (var launcher = new Launcher("release1").Checked())
        {
            Action<Keys> press = key =>
            {
                // BeginInvoke lets the test time the handler: the wait handle is set only when
                // OnKeyDown has returned on the UI thread.
                var pressed = launcher.Form.BeginInvoke((Action)(() => Launcher.Raise(launcher.Form, "OnKeyDown", new KeyEventArgs(Keys.Control | key))));
                bool ended = pressed.AsyncWaitHandle.WaitOne(15000);
                // Without its client, a loop that keeps starting clients throws and ends.
                if (!ended)
                    File.Delete(client);
                Assert.True(ended, "clients are still being started");
                launcher.Form.EndInvoke(pressed);
            };
            press(Keys.NumPad2);
            Launcher.WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Length == 2, 10, "two clients");

            Launcher.KillGames();
            File.Delete(client);
            File.Delete(log);
            press(Keys.NumPad1);
            Assert.False(File.Exists(log));
        }
    }

    [Theory]
    [InlineData("release2", "/release2/PelvatraRetroClient/packs/lang.zip")]
    [InlineData("release2-nopacks", "/release2-nopacks/PelvatraRetroClient/app/lang/i18n_fr.d2i")]
    public void UpdateBringsTheChangedAndAddedFiles(string site, string request)
    {
        // Each site brings release 2 over an installed release 1: release2 serves a lang.zip pack,
        // release2-nopacks only single files under app/. The request checked is the one each site
        // should show.
        Launcher.Prepare("release1", "1");
        int from = Requests(0).Length;
        using (var launcher = new Launcher(site).Checked())
        {
            launcher.Click("pictureBoxMaj");
            WaitForPlay(launcher);
        }
        Launcher.AssertInstalled("release2");
        Assert.Equal("2", Version());
        Assert.Contains(Requests(from), r => r.Contains(request));
        // Neither world.d2p nor the full app.zip is fetched, so the update does not fall back to
        // the whole archive.
        Assert.DoesNotContain(Requests(from), r => r.Contains("world.d2p") || r.Contains("app.zip"));
    }

    [Fact]
    public void RepairRestoresMissingAndCorruptFilesAndLeavesGoodOnes()
    {
        Launcher.Prepare("release1", "1");
        File.Delete(Path.Combine(Launcher.App, "data", "items.d2o"));
        File.WriteAllText(Path.Combine(Launcher.App, "lang", "i18n_en.d2i"), "corrupt");
        var good = Path.Combine(Launcher.App, "lang", "i18n_fr.d2i");
        // A fixed old write time marks the good file; if the repair rewrote it, the time would
        // change.
        var old = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        File.SetLastWriteTimeUtc(good, old);
        using (var launcher = new Launcher("release1").Checked())
        {
            launcher.Click("pictureBoxSetting");
            launcher.Click("pictureBoxReparer");
            // Waiting for Reparation first keeps WaitForPlay from passing at once on the Done
            // state and Play button left by the version check.
            Launcher.WaitFor(() => launcher.Form.Task_State == Pelvatra.State.Reparation, 10, "repair");
            WaitForPlay(launcher);
        }
        Launcher.AssertInstalled("release1");
        Assert.Equal(old, File.GetLastWriteTimeUtc(good));
    }

    [Fact]
    public void RepairThatFailedCanBeRunAgain()
    {
        Launcher.Prepare("release1", "1");
        File.Delete(Path.Combine(Launcher.App, "data", "items.d2o"));
        using (var launcher = new Launcher("release1").Checked())
        {
            var configuration = launcher.Get<GarlaRia.Services.LauncherService>("LauncherService").Downloader.Configuration;
            var checksums = configuration.ChecksumHostName;
            Action repair = () =>
            {
                launcher.Click("pictureBoxSetting");
                launcher.Click("pictureBoxReparer");
                // A repair that fails still ends in Done, which is what lets it be started again.
                Launcher.WaitFor(() => launcher.Form.Task_State == Pelvatra.State.Done, 30, "end of the repair");
            };
            // Nothing is expected to answer at this address, so the first repair cannot fetch its
            // checksum list and leaves the deleted file missing.
            configuration.ChecksumHostName = "http://127.0.0.1:9/checksumMd5.ch";
            repair();
            Assert.False(File.Exists(Path.Combine(Launcher.App, "data", "items.d2o")));

            configuration.ChecksumHostName = checksums;
            repair();
            WaitForPlay(launcher);
        }
        Launcher.AssertInstalled("release1");
    }

    [Fact]
    public void PlayWithTheClientMissingRepairsIt()
    {
        Launcher.Prepare("release1", "1");
        File.Delete(Path.Combine(Launcher.App, "Dofus.exe"));
        using (var launcher = new Launcher("release1").Checked())
        {
            // BeginInvoke, not Invoke, keeps the test thread free to find and close the
            // Notification dialog the click opens while the handler may still be waiting on it.
            launcher.Form.BeginInvoke((Action)(() => Launcher.Raise(launcher.Control<Control>("pictureBoxJouer"), "OnClick")));
            Launcher.ClickDialog(Launcher.Dialog(), "LabelClose");
            Launcher.WaitFor(() => File.Exists(Path.Combine(Launcher.App, "Dofus.exe")), 60, "repaired client");
            Launcher.WaitFor(() => launcher.Form.Task_State == Pelvatra.State.Done, 60, "end of the repair");
            SettingsTests.AssertMainView(launcher);
        }
        Launcher.AssertInstalled("release1");
    }
}
