using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Rich Presence (job 15) against the Discord stand-in, whose log has a JSON line per event.</summary>
public class DiscordTests
{
    static List<Dictionary<string, object>> Entries(int from)
    {
        var path = Environment.GetEnvironmentVariable("DISCORD_STUB_LOG");
        var lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        return lines.Skip(from).Select(JsonHelper.Deserialize<Dictionary<string, object>>).ToList();
    }

    static string Invite(Dictionary<string, object> entry)
    {
        var activity = entry["activity"] as Dictionary<string, object>;
        return activity == null ? null : (string)((Dictionary<string, object>)((ArrayList)activity["buttons"])[1])["url"];
    }

    [Fact]
    public void OneConnectionPublishesTheDataInfoInviteAndClearsItOnExit()
    {
        Launcher.Prepare("release1", "1");
        int from = Entries(0).Count;
        using (var launcher = new Launcher("release1").Checked())
        {
            Launcher.WaitFor(() => Entries(from).Any(e => e.ContainsKey("activity") && Invite(e) == "https://discord.gg/pelvatra-sample"), 20, "invite");
            launcher.BeforeClosing();
            launcher.Click("pictureBoxExit");
            Launcher.WaitFor(() => Entries(from).Any(e => e.ContainsKey("activity") && e["activity"] == null), 20, "cleared presence");
        }
        var entries = Entries(from);
        Assert.Single(entries.Where(e => e.ContainsKey("handshake")));
        Assert.Equal("https://discord.gg/pelvatra-sample", entries.Where(e => e.ContainsKey("activity")).Select(Invite).Last(i => i != null));
    }
}
