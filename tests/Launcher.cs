using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GarlaRia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A real Form1 on its own UI thread, started as Program.Main starts it, with LinkHost pointed at
/// one site of the file-host stand-in. Controls and handlers are reached through reflection.
/// </summary>
public sealed class Launcher : IDisposable
{
    public const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    public static readonly string Port = Environment.GetEnvironmentVariable("FILE_HOST_PORT") ?? "8089";
    public static readonly string Www = Environment.GetEnvironmentVariable("FILE_HOST_WWW");
    public static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelvatraRetro");
    public static readonly string App = Path.Combine(Folder, "app");

    public Form1 Form;
    private readonly Thread ui;

    public static string Url(string site)
    {
        return site.StartsWith("http") ? site : "http://127.0.0.1:" + Port + "/" + site + "/";
    }

    /// <summary>Empties the launcher's folder, optionally fills app\ from a release, and writes version.info.</summary>
    public static void Prepare(string installedSite = null, string version = null)
    {
        KillGames();
        if (Directory.Exists(Folder))
            Directory.Delete(Folder, true);
        Directory.CreateDirectory(Folder);
        if (installedSite != null)
            foreach (var file in Directory.GetFiles(ReleaseApp(installedSite), "*", SearchOption.AllDirectories))
            {
                var target = App + file.Substring(ReleaseApp(installedSite).Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        if (version != null)
            File.WriteAllText(Path.Combine(Folder, "version.info"), version);
    }

    public static string ReleaseApp(string site)
    {
        return Path.Combine(Www, site, "PelvatraRetroClient", "app");
    }

    public Launcher(string site = "release1")
    {
        // A control touched from another thread than its own throws, as under a debugger on Windows.
        System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = true;
        var settings = (SettingsBase)typeof(Form1).Assembly.GetType("Pelvatra.Properties.Settings").GetProperty("Default").GetValue(null);
        settings["LinkHost"] = Url(site);
        settings["LinkHostPicture"] = Url(site) + "images";

        var shown = new ManualResetEvent(false);
        Exception failure = null;
        ui = new Thread(() =>
        {
            try
            {
                Form = new Form1();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            }
            catch (Exception e)
            {
                failure = e;
                shown.Set();
            }
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        Assert.True(shown.WaitOne(30000), "the window did not open");
        if (failure != null)
            throw failure;
    }

    public T Get<T>(string field)
    {
        return (T)typeof(Form1).GetField(field, Any).GetValue(Form);
    }

    public T Control<T>(string field) where T : Control
    {
        return Get<T>(field);
    }

    /// <summary>Runs on the UI thread and returns its result.</summary>
    public T Ui<T>(Func<T> action)
    {
        return (T)Form.Invoke(action);
    }

    public void Ui(Action action)
    {
        Form.Invoke(action);
    }

    public object Call(string method, params object[] args)
    {
        return Ui(() => typeof(Form1).GetMethod(method, Any).Invoke(Form, args));
    }

    /// <summary>Raises a control's own event (Click, MouseEnter, …) as the window would.</summary>
    public static void Raise(Control control, string on, EventArgs args = null)
    {
        typeof(Control).GetMethod(on, Any, null, new[] { args == null ? typeof(EventArgs) : args.GetType() }, null)
            .Invoke(control, new object[] { args ?? EventArgs.Empty });
    }

    public void Click(string control)
    {
        Ui(() => Raise(Control<Control>(control), "OnClick"));
    }

    public void Hover(string control, bool enter)
    {
        Ui(() => Raise(Control<Control>(control), enter ? "OnMouseEnter" : "OnMouseLeave"));
    }

    public bool Visible(string control)
    {
        return Ui(() => Control<Control>(control).Visible);
    }

    public static void WaitFor(Func<bool> condition, int seconds = 30, string what = "condition")
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed.TotalSeconds < seconds, what + " not reached in " + seconds + " s");
            Thread.Sleep(100);
        }
    }

    /// <summary>Waits until the version check has left Started and shown its result.</summary>
    public Launcher Checked()
    {
        WaitFor(() => Form.Task_State == Pelvatra.State.Done, 30, "version check");
        Thread.Sleep(500);
        return this;
    }

    /// <summary>The action button shown: pictureBoxInstaller, pictureBoxMaj, pictureBoxJouer or null.</summary>
    public string ActionButton()
    {
        return new[] { "pictureBoxInstaller", "pictureBoxMaj", "pictureBoxJouer" }.SingleOrDefault(Visible);
    }

    /// <summary>The open dialog of this launcher, once one is shown.</summary>
    public static Form Dialog(string type = "Notification")
    {
        Form dialog = null;
        WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == type)) != null, 20, type);
        return dialog;
    }

    public static void ClickDialog(Form dialog, string control)
    {
        dialog.BeginInvoke((Action)(() => Raise((Control)dialog.GetType().GetField(control, Any).GetValue(dialog), "OnClick")));
    }

    public static Color Pixel(Image image)
    {
        return ((Bitmap)image).GetPixel(image.Width / 2, image.Height / 2);
    }

    public static Color Resource(string name)
    {
        return Pixel((Image)typeof(Form1).Assembly.GetType("Pelvatra.Properties.Resources").GetProperty(name, Any).GetValue(null));
    }

    /// <summary>Every file of the release, with its bytes equal to the local copy.</summary>
    public static void AssertInstalled(string site)
    {
        foreach (var file in Directory.GetFiles(ReleaseApp(site), "*", SearchOption.AllDirectories))
        {
            var local = App + file.Substring(ReleaseApp(site).Length);
            Assert.True(File.Exists(local), local + " is missing");
            Assert.True(File.ReadAllBytes(file).SequenceEqual(File.ReadAllBytes(local)), local + " differs");
        }
    }

    /// <summary>Ends the game stand-ins started from app\ (they record their process id in started.log).</summary>
    public static void KillGames()
    {
        var log = Path.Combine(App, "started.log");
        if (!File.Exists(log))
            return;
        foreach (var line in File.ReadAllLines(log))
            try { Process.GetProcessById(int.Parse(line.Split('|')[0])).Kill(); } catch { }
    }

    /// <summary>
    /// Readies the window's threads for its closing, which ends the whole process in the program.
    /// The worker loop only sleeps once the window is gone (aborting it would run its catch, which
    /// opens a dialog); the news rotation would call into the closed window.
    /// </summary>
    public void BeforeClosing()
    {
        // The worker sets Done before its last calls into the window: wait until it has been
        // asleep in its 2 s poll for a while.
        WaitFor(() => Form.Task_State == Pelvatra.State.Done, 60, "end of the worker's job");
        var asleep = Stopwatch.StartNew();
        WaitFor(() =>
        {
            var worker = Get<Thread>("Thread_Task");
            if (worker.IsAlive && (worker.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == 0)
                asleep.Restart();
            return asleep.ElapsedMilliseconds > 400;
        }, 30, "idle worker");
        if (Get<Thread>("Thread_Task") != null)
            Get<Thread>("Thread_Task").IsBackground = true;
        if (Get<Thread>("Thread_News") != null)
            Get<Thread>("Thread_News").Abort();
    }

    public void Dispose()
    {
        if (ui.IsAlive)
        {
            BeforeClosing();
            Form.Invoke((Action)Form.Close);
        }
        ui.Join(10000);
        KillGames();
    }
}
