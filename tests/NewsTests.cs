/*
 * Checks the news strip of a freshly opened window: which news the background and text show at
 * start, on hover and after the rotation. It also checks that thumbnails stay tied to their own
 * entry when one image is missing. Images are compared by their centre pixel, so a served PNG and
 * the displayed image match when that pixel matches.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

/// <summary>News (job 3): thumbnails and texts from data.info, hover, and the 7 s rotation.</summary>
public class NewsTests
{
    static Color Served(int news)
    {
        // Centre pixel of news image number news as the file host serves it for release1.
        using (var image = new Bitmap(Path.Combine(Launcher.Www, "release1", "images", "news" + news + ".png")))
            return Launcher.Pixel(image);
    }

    static Color Background(Launcher launcher)
    {
        return launcher.Ui(() => Launcher.Pixel(launcher.Control<PictureBox>("pictureBoxFond").Image));
    }

    static string Text(Launcher launcher)
    {
        return launcher.Ui(() => launcher.Control<Label>("labelTextNews").Text);
    }

    [Fact]
    public void FirstNewsSetsBackgroundAndTextAndHoverShowsAnother()
    {
        Launcher.Prepare();
        using (var launcher = new Launcher().Checked())
        {
            Assert.True(launcher.Visible("pictureBoxNews3"));
            Assert.Equal(Served(1), Background(launcher));
            Assert.Equal("Nouvelle saison ouverte", Text(launcher));

            launcher.Hover("pictureBoxNews2", true);
            Assert.Equal(Served(2), Background(launcher));
            Assert.Equal("Tournoi ce week-end", Text(launcher));

            launcher.Hover("pictureBoxNews2", false);
            Assert.Equal(Served(1), Background(launcher));
            Assert.Equal("Nouvelle saison ouverte", Text(launcher));
        }
    }

    [Fact]
    public void RotationMovesBackgroundAndMarkerToTheNextNewsAfterSevenSeconds()
    {
        Launcher.Prepare();
        using (var launcher = new Launcher().Checked())
        {
            // No hover happens here, so the background can only change through the rotation; 10 s
            // allows for its interval.
            Launcher.WaitFor(() => Background(launcher) == Served(2), 10, "second news");
            Assert.True(launcher.Visible("pictureBoxNewsSelected2"));
            Assert.False(launcher.Visible("pictureBoxNewsSelected1"));
            Assert.Equal("Tournoi ce week-end", Text(launcher));
        }
    }

    [Fact]
    public void ThumbnailsKeepTheirOwnNewsWhenAnImageIsMissing()
    {
        // Release 1's news, with the first image not served.
        var site = Path.Combine(Launcher.Www, "news-gap");
        // The site is built on disk under the file host's folder; every file is written with
        // overwrite, so an earlier run's copy is replaced.
        Directory.CreateDirectory(Path.Combine(site, "PelvatraRetroClient"));
        Directory.CreateDirectory(Path.Combine(site, "images"));
        File.WriteAllText(Path.Combine(site, "PelvatraRetroClient", "data.info"), File.ReadAllText(
            Path.Combine(Launcher.Www, "release1", "PelvatraRetroClient", "data.info")).Replace("news1.png", "missing.png"));
        foreach (var image in new[] { "news2.png", "news3.png" })
            File.Copy(Path.Combine(Launcher.Www, "release1", "images", image), Path.Combine(site, "images", image), true);

        Launcher.Prepare();
        using (var launcher = new Launcher("news-gap").Checked())
        {
            // The entry whose image is missing hides its thumbnail rather than taking another
            // news's image.
            Assert.False(launcher.Visible("pictureBoxNews1"));
            launcher.Hover("pictureBoxNews3", true);
            // The third thumbnail still shows the third news, so entries after the gap are not
            // shifted onto earlier thumbnails.
            Assert.Equal(Served(3), Background(launcher));
            Assert.Equal("Maintenance terminée", Text(launcher));
        }
    }
}
