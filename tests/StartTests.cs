using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GarlaRia;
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
            foreach (var hidden in new[] { "pictureBoxFR", "pictureBoxEN", "pictureBoxES", "pictureBoxReparer", "pictureBxClearCache" })
                Assert.False(launcher.Visible(hidden), hidden);
            Assert.Equal("Jouer", launcher.Ui(() => launcher.Get<ToolTip>("toolTip").GetToolTip(launcher.Control<Control>("pictureBoxJouer"))));
        }
    }

    [Fact]
    public void LibrariesMissingBesideTheExeLoadFromItsResources()
    {
        var resolve = typeof(Form1).Assembly.GetType("GarlaRia.Program").GetMethod("ResolveEmbeddedDll", Launcher.Any);
        Func<string, Assembly> load = name => (Assembly)resolve.Invoke(null, new object[] { null, new ResolveEventArgs(name) });

        Assert.Equal("DiscordRPC", load("DiscordRPC, Version=1.6.1.70, Culture=neutral, PublicKeyToken=null").GetName().Name);
        Assert.Equal("Newtonsoft.Json", load("Newtonsoft.Json, Version=13.0.0.0, Culture=neutral, PublicKeyToken=30ad4fe6b2a6aeed").GetName().Name);
        Assert.Null(load("Other.Library, Version=1.0.0.0"));
    }
}
