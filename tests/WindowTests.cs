/*
 * Checks behaviour around the launcher form: minimising to the tray and restoring, dragging the
 * window, which links OpenWebLink passes on, the answers of the notification dialog in each
 * language, and hover images on buttons. Most tests reach handlers that are not public by name,
 * through launcher.Call, Launcher.Raise or reflection with Launcher.Any. Form state is read
 * through launcher.Ui.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Reflection;
using System.Windows.Forms;
using GarlaRia;
using Pelvatra;
using Xunit;

/// <summary>Tray (job 11), moving the window (13), links (14), the notification dialog (16) and hover images (18).</summary>
public class WindowTests
{
    [Fact]
    public void MinimiseHidesToTheTrayAndDoubleClickRestores()
    {
        Launcher.Prepare();
        using (var launcher = new Launcher().Checked())
        {
            var tray = launcher.Get<NotifyIcon>("notifyIcon");
            launcher.Click("pictureBoxMinimiser");
            Assert.False(launcher.Ui(() => launcher.Form.Visible));
            Assert.True(tray.Visible);

            // The tray handler is called directly with a left-button, two-click event instead of a
            // real double-click on the icon.
            launcher.Call("NotifyIcon_MouseDoubleClick", tray, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
            Assert.True(launcher.Ui(() => launcher.Form.Visible));
            Assert.False(tray.Visible);
        }
    }

    [Fact]
    public void DraggingWithTheLeftButtonMovesTheWindow()
    {
        Launcher.Prepare();
        using (var launcher = new Launcher().Checked())
        {
            // Raises the named protected mouse handler of the form with the given button and
            // point, and returns the form location right after it.
            Func<string, MouseButtons, int, int, Point> mouse = (on, button, x, y) => launcher.Ui(() =>
            {
                Launcher.Raise(launcher.Form, on, new MouseEventArgs(button, 1, x, y, 0));
                return launcher.Form.Location;
            });
            var start = launcher.Ui(() => launcher.Form.Location);
            mouse("OnMouseDown", MouseButtons.Left, 100, 100);
            // Worked case: a left press at (100,100) and then a left move to (130,120) shifts the
            // window by the 30 and 20 pixel difference.
            Assert.Equal(new Point(start.X + 30, start.Y + 20), mouse("OnMouseMove", MouseButtons.Left, 130, 120));
            mouse("OnMouseUp", MouseButtons.Left, 130, 120);
            // After release, moving with no button must leave the window where the drag put it.
            Assert.Equal(new Point(start.X + 30, start.Y + 20), mouse("OnMouseMove", MouseButtons.None, 200, 200));
            mouse("OnMouseDown", MouseButtons.Right, 100, 100);
            // A right-button press and move does not drag either.
            Assert.Equal(new Point(start.X + 30, start.Y + 20), mouse("OnMouseMove", MouseButtons.Right, 150, 150));
        }
    }

    [Fact]
    public void OnlyHttpLinksAreHandedToTheSystem()
    {
        var open = typeof(Form1).GetMethod("OpenWebLink", Launcher.Any);
        // These two non-http inputs must return without throwing, so neither of them reached
        // Process.Start.
        open.Invoke(null, new object[] { "file:///etc/passwd" });
        open.Invoke(null, new object[] { "not a link" });
        // Mono cannot open a URL, so reaching Process.Start shows as its error.
        var handed = Assert.Throws<TargetInvocationException>(() => open.Invoke(null, new object[] { "http://127.0.0.1:8089/news/1" }));
        Assert.IsType<Win32Exception>(handed.InnerException);
    }

    [Fact]
    public void NotificationReturnsTrueOnlyForYesAndFollowsTheLanguage()
    {
        Launcher.Prepare();
        using (var launcher = new Launcher().Checked())
        {
            Func<bool, string, bool> answer = (dialog, control) =>
            {
                // BeginInvoke queues the dialog on the form thread, so this thread stays free to
                // find and click it. EndInvoke then waits for the returned answer.
                var asked = launcher.Form.BeginInvoke((Func<bool>)(() => launcher.Form.DisplayNotification("Titre", "Contenu", dialog)));
                Launcher.ClickDialog(Launcher.Dialog(), control);
                return (bool)launcher.Form.EndInvoke(asked);
            };
            Assert.True(answer(true, "labelYes"));
            Assert.True(answer(true, "pictureBoxYes"));
            Assert.False(answer(true, "labelNo"));
            Assert.False(answer(true, "pictureBoxExit"));
            // With the question flag false, the dialog is closed through LabelClose and the answer
            // is false.
            Assert.False(answer(false, "LabelClose"));
        }
        foreach (var lang in new[] { "FR", "EN", "ES" })
            using (var notification = new Notification("Titre", "Contenu", new PrivateFontCollection(), true, lang))
            {
                // The button labels are private fields, read by reflection from the Notification
                // built for each language.
                Func<string, string> text = label => ((Label)typeof(Notification).GetField(label, Launcher.Any).GetValue(notification)).Text;
                Assert.Equal(lang == "FR" ? "Oui Non" : lang == "EN" ? "Yes No" : "Sí No", text("labelYes") + " " + text("labelNo"));
            }
    }

    [Fact]
    public void ButtonsSwapTheirImageOnHoverInTheWindowLanguage()
    {
        Launcher.Prepare();
        using (var launcher = new Launcher().Checked())
        {
            Func<string, Image> image = box => launcher.Ui(() => launcher.Control<PictureBox>(box).Image);
            launcher.Hover("pictureBoxInstaller", true);
            Assert.Equal(Launcher.Resource("install_hover"), Launcher.Pixel(image("pictureBoxInstaller")));
            launcher.Hover("pictureBoxInstaller", false);
            Assert.Equal(Launcher.Resource("install"), Launcher.Pixel(image("pictureBoxInstaller")));
            launcher.Hover("pictureBoxSite", true);
            Assert.Equal(Launcher.Resource("site"), Launcher.Pixel(image("pictureBoxSite")));
            launcher.Hover("pictureBoxSite", false);
            // The site button has no image at rest, so leaving it clears the image back to null.
            Assert.Null(image("pictureBoxSite"));

            // Picking the ES flag between two settings clicks switches the window language, which
            // the installer hover image then follows.
            launcher.Click("pictureBoxSetting");
            launcher.Click("pictureBoxES");
            launcher.Click("pictureBoxSetting");
            launcher.Hover("pictureBoxInstaller", true);
            Assert.Equal(Launcher.Resource("install_hover_es"), Launcher.Pixel(image("pictureBoxInstaller")));
            // The flag of the language in use keeps no hover image; the others get theirs.
            launcher.Hover("pictureBoxES", true);
            Assert.Null(image("pictureBoxES"));
            launcher.Hover("pictureBoxEN", true);
            Assert.Equal(Launcher.Resource("en"), Launcher.Pixel(image("pictureBoxEN")));
        }
    }
}
