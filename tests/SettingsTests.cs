/*
 * Checks the settings view and the SettingsForm window on a launcher with release 1 installed. It
 * covers showing and hiding the view, choosing a language and reading it back at the next start,
 * and clearing the client's cache. The cache tests build a fake AppData folder and point the
 * AppData environment variable at it, so the test can see which entries survived. Backgrounds and
 * button images are compared with the program's own resources by centre pixel.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Pelvatra;
using Xunit;

/// <summary>Settings view (job 9), Language (10), Clear cache (7) and the SettingsForm window (17).</summary>
public class SettingsTests
{
    /// <summary>
    /// The controls that belong to the settings view and must be hidden on the main view.
    /// </summary>
    static readonly string[] SettingsControls = { "pictureBoxFR", "pictureBoxEN", "pictureBoxES", "pictureBoxReparer", "pictureBxClearCache" };
    /// <summary>
    /// The client's language file sits in app\, the launcher's own choice in the launcher folder.
    /// </summary>
    static readonly string ConfigLang = Path.Combine(Launcher.App, "config-lang-fr.xml");
    static readonly string LangFile = Path.Combine(Launcher.Folder, "Lang.txt");

    static string AppDataWithCache()
    {
        var appData = Path.Combine(Path.GetTempPath(), "pelvatra-appdata");
        if (Directory.Exists(appData))
            Directory.Delete(appData, true);
        // Two entries named for the client and two unrelated ones, so the clear can be checked to
        // remove only the first pair.
        Directory.CreateDirectory(Path.Combine(appData, "DofusCache", "maps"));
        Directory.CreateDirectory(Path.Combine(appData, "OtherGame"));
        File.WriteAllText(Path.Combine(appData, "Dofus.log"), "log");
        File.WriteAllText(Path.Combine(appData, "notes.txt"), "keep");
        // Sets the variable for this process only; the window runs in this same process, so it
        // sees the new value.
        Environment.SetEnvironmentVariable("AppData", appData);
        return appData;
    }

    /// <summary>The main view: background and news shown, the settings controls hidden.</summary>
    public static void AssertMainView(Launcher launcher)
    {
        Assert.True(launcher.Visible("pictureBoxFond"));
        Assert.True(launcher.Visible("pictureBoxNews1"));
        Assert.All(SettingsControls, c => Assert.False(launcher.Visible(c), c));
    }

    static void AssertOnlyDofusEntriesGone(string appData)
    {
        Assert.False(Directory.Exists(Path.Combine(appData, "DofusCache")));
        Assert.False(File.Exists(Path.Combine(appData, "Dofus.log")));
        Assert.True(Directory.Exists(Path.Combine(appData, "OtherGame")));
        Assert.True(File.Exists(Path.Combine(appData, "notes.txt")));
    }

    [Fact]
    public void SettingsButtonTogglesBetweenMainAndSettingsViews()
    {
        Launcher.Prepare("release1", "1");
        using (var launcher = new Launcher().Checked())
        {
            launcher.Click("pictureBoxSetting");
            Assert.False(launcher.Visible("pictureBoxFond"));
            Assert.False(launcher.Visible("pictureBoxNews1"));
            Assert.All(SettingsControls, c => Assert.True(launcher.Visible(c), c));
            // The settings view swaps the window's background to the French settings image.
            Assert.Equal(Launcher.Resource("settings___fr"), Launcher.Pixel(launcher.Ui(() => launcher.Form.BackgroundImage)));

            launcher.Click("pictureBoxSetting");
            AssertMainView(launcher);
            // Clicking the same button again returns to the main view and its framing background.
            Assert.Equal(Launcher.Resource("framing"), Launcher.Pixel(launcher.Ui(() => launcher.Form.BackgroundImage)));
        }
    }

    [Fact]
    public void ChosenLanguageIsSavedFollowedAndReadBackAtTheNextStart()
    {
        Launcher.Prepare("release1", "1");
        // The file is seeded with other content so that the rewrite can be seen.
        File.WriteAllText(ConfigLang, "old");
        using (var launcher = new Launcher().Checked())
        {
            launcher.Click("pictureBoxSetting");
            launcher.Click("pictureBoxEN");
            Assert.Equal("EN", File.ReadAllText(LangFile));
            Assert.Contains("<lang>en</lang>", File.ReadAllText(ConfigLang));
            Assert.Equal(Launcher.Resource("settings___en"), Launcher.Pixel(launcher.Ui(() => launcher.Form.BackgroundImage)));
            Assert.Equal("Your client is up to date.", launcher.Ui(() => launcher.Control<Label>("LabelInformation").Text));
            Assert.Equal("New season open", launcher.Ui(() => launcher.Control<Label>("labelTextNews").Text));
        }
        // A second window opened without Prepare reads the saved Lang.txt back.
        using (var launcher = new Launcher().Checked())
        {
            Assert.Equal("EN", launcher.Get<string>("Lang"));
            // The Play button's image follows the language too.
            Assert.Equal(Launcher.Resource("play_en"), Launcher.Pixel(launcher.Ui(() => launcher.Control<PictureBox>("pictureBoxJouer").Image)));
        }
    }

    [Fact]
    public void ClientLanguageFileIsOnlyRewrittenWhenItExists()
    {
        Launcher.Prepare("release1", "1");
        using (var launcher = new Launcher().Checked())
        {
            launcher.Click("pictureBoxSetting");
            launcher.Click("pictureBoxES");
            Assert.Equal("ES", File.ReadAllText(LangFile));
            // With no client language file present, choosing a language does not create one.
            Assert.False(File.Exists(ConfigLang));
        }
    }

    [Fact]
    public void ClearCacheDeletesOnlyTheDofusEntriesOfAppData()
    {
        Launcher.Prepare("release1", "1");
        var appData = AppDataWithCache();
        using (var launcher = new Launcher().Checked())
        {
            launcher.Click("pictureBoxSetting");
            launcher.Click("pictureBxClearCache");
            AssertOnlyDofusEntriesGone(appData);
            // Clearing the cache also leaves the settings view for the main view.
            AssertMainView(launcher);
        }
    }

    [Fact]
    public void SettingsFormOpensAndActsThroughItsOwner()
    {
        Launcher.Prepare("release1", "1");
        var appData = AppDataWithCache();
        using (var launcher = new Launcher().Checked())
        {
            // Created and shown on the UI thread with the main window as its owner, which its
            // buttons act through.
            var settings = launcher.Ui(() => { var f = new SettingsForm(launcher.Form); f.Show(launcher.Form); return f; });
            Assert.NotNull(launcher.Ui(() => settings.Icon));
            Func<string, Control> control = name => (Control)typeof(SettingsForm).GetField(name, Launcher.Any).GetValue(settings);
            Assert.NotNull(launcher.Ui(() => ((PictureBox)control("pictureBoxExit")).Image));

            launcher.Ui(() => Launcher.Raise(control("pictureBoxViderCache"), "OnClick"));
            AssertOnlyDofusEntriesGone(appData);
            AssertMainView(launcher);

            launcher.Ui(() => Launcher.Raise(control("pictureBoxReparer"), "OnClick"));
            // Read straight after the click has returned, so the handler must set Reparation
            // before returning.
            Assert.Equal(State.Reparation, launcher.Form.Task_State);
            Launcher.WaitFor(() => launcher.Form.Task_State == State.Done, 60, "end of the repair");
            AssertMainView(launcher);

            launcher.Ui(() => Launcher.Raise(control("pictureBoxExit"), "OnClick"));
            // The exit button disposes the form, not just hides it.
            Assert.True(launcher.Ui(() => settings.IsDisposed));
        }
    }
}
