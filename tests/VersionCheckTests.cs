/*
 * Drives the start-up version check. Launcher.Prepare sets the local client state and the Launcher
 * constructor argument picks the remote answer. Each test then reads which action button
 * ActionButton reports and the text shown. Most tests call Checked before reading anything. The
 * malformed case instead reads while the notification dialog is still open, and calls Checked only
 * after closing it.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

/// <summary>The version check at start (job 2): its three outcomes and its two failures.</summary>
public class VersionCheckTests
{
    [Fact]
    public void WithoutVersionInfoInstallShows()
    {
        Launcher.Prepare();
        // Prepare with no arguments leaves no version info, so the install button is expected.
        using (var launcher = new Launcher("release1").Checked())
            Assert.Equal("pictureBoxInstaller", launcher.ActionButton());
    }

    [Fact]
    public void NewerRemoteVersionShowsUpdate()
    {
        Launcher.Prepare("release1", "1");
        using (var launcher = new Launcher("release2").Checked())
            Assert.Equal("pictureBoxMaj", launcher.ActionButton());
    }

    [Fact]
    public void SameVersionShowsPlayAndUpToDate()
    {
        Launcher.Prepare("release1", "1");
        using (var launcher = new Launcher("release1").Checked())
        {
            Assert.Equal("pictureBoxJouer", launcher.ActionButton());
            Assert.Equal("Votre client est à jour.", launcher.Ui(() => launcher.Control<Label>("LabelInformation").Text));
        }
    }

    [Fact]
    public void MaintenanceShowsItsTextAndNoActionButton()
    {
        Launcher.Prepare("release1", "1");
        using (var launcher = new Launcher("maintenance").Checked())
        {
            // Maintenance shows no action button at all, so ActionButton gives null rather than a
            // name.
            Assert.Null(launcher.ActionButton());
            Assert.Equal("Le launcher est actuellement en maintenance, veuillez réessayer plus tard.",
                launcher.Ui(() => launcher.Control<Label>("labelTextNews").Text));
        }
    }

    [Fact]
    public void HostDownWithTheClientInstalledStillOffersPlay()
    {
        Launcher.Prepare("release1", "1");
        // The client is installed here, so an unreachable host still leads to the play button. The
        // news label only needs to contain the continue message.
        using (var launcher = new Launcher("http://127.0.0.1:9/").Checked())
        {
            Assert.Equal("pictureBoxJouer", launcher.ActionButton());
            Assert.Contains("Vous pouvez continuer à jouer.", launcher.Ui(() => launcher.Control<Label>("labelTextNews").Text));
        }
    }

    [Fact]
    public void MalformedDataWithoutClientBlocksAndNotifies()
    {
        Launcher.Prepare();
        using (var launcher = new Launcher("broken"))
        {
            var dialog = Launcher.Dialog();
            Assert.Equal("Le launcher est actuellement indisponible et votre client n'est pas installé. Veuillez réessayer plus tard.",
                launcher.Ui(() => launcher.Control<Label>("labelTextNews").Text));
            Assert.Null(launcher.ActionButton());
            // The dialog is closed before Checked is called, the reverse of the order the other
            // tests use.
            Launcher.ClickDialog(dialog, "LabelClose");
            launcher.Checked();
        }
    }
}
