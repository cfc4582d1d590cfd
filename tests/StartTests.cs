/*
 * Starts the launcher window and checks its title, its 1000 by 600 client area, its icon, its
 * background against a stored resource, the hidden flag, repair and cache buttons, and the play
 * button tooltip.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

public class StartTests
{
    [Fact]
    public void WindowOpensWithItsResourcesAndTheSettingsControlsHidden()
    {
        Launcher.Prepare();
        using (var launcher = new Launcher())
        {
            Assert.Equal("Pelvatra Retro", launcher.Ui(() => launcher.Form.Text));
            Assert.Equal(new Size(1000, 600), launcher.Ui(() => launcher.Form.ClientSize));
            Assert.NotNull(launcher.Ui(() => launcher.Form.Icon));
            Assert.Equal(Launcher.Resource("framing"), Launcher.Pixel(launcher.Ui(() => launcher.Form.BackgroundImage)));
            // The control name is passed as the message, so a failure says which one was visible.
            foreach (var hidden in new[] { "pictureBoxFR", "pictureBoxEN", "pictureBoxES", "pictureBoxReparer", "pictureBxClearCache" })
                Assert.False(launcher.Visible(hidden), hidden);
            Assert.Equal("Jouer", launcher.Ui(() => launcher.Get<ToolTip>("toolTip").GetToolTip(launcher.Control<Control>("pictureBoxJouer"))));
        }
    }
}
