/*
 * Runs the built exe as a separate mono process from a temporary folder and checks the presence it
 * publishes and that its close button ends it. New log entries and new windows are told apart from
 * those that existed before the start. The entries are then narrowed to the one connection that
 * made a handshake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The program as its user runs it (jobs 1, 12 and 15): its own exe and config, without the two
/// libraries beside it, against the file host and the Discord stand-in, whose log has a JSON line
/// per event, and closed with its close button through X (xdotool).
/// </summary>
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
        var activity = entry.ContainsKey("activity") ? entry["activity"] as Dictionary<string, object> : null;
        // The invite is the url of the activity's second button; an entry with no activity gives
        // null.
        return activity == null ? null : (string)((Dictionary<string, object>)((ArrayList)activity["buttons"])[1])["url"];
    }

    static string[] Windows()
    {
        // Lists the ids of visible windows whose title is exactly Pelvatra Retro, one per output
        // line.
        var xdotool = Process.Start(new ProcessStartInfo("xdotool", "search --onlyvisible --name \"^Pelvatra Retro$\"") { UseShellExecute = false, RedirectStandardOutput = true });
        var found = xdotool.StandardOutput.ReadToEnd();
        xdotool.WaitForExit();
        return found.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void ProgramWithoutItsLibrariesPublishesOnePresenceWithTheInviteAndItsCloseButtonEndsIt()
    {
        var folder = Path.Combine(Path.GetTempPath(), "pelvatra-exe");
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);
        // Only the exe, its config and the System.*.dll files are copied; the other files of the
        // build folder stay behind.
        foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Pelvatra Retro.exe*").Concat(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "System.*.dll")))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        var config = Path.Combine(folder, "Pelvatra Retro.exe.config");
        // Both the images link and the base link in the config are pointed at release1 on the
        // local file host.
        File.WriteAllText(config, File.ReadAllText(config)
            .Replace("https://files.launcher-host.example/images", Launcher.Url("release1") + "images")
            .Replace("https://files.launcher-host.example/", Launcher.Url("release1")));

        int from = Entries(0).Count;
        var before = Windows();
        var program = Process.Start(new ProcessStartInfo("mono", "\"Pelvatra Retro.exe\"") { WorkingDirectory = folder, UseShellExecute = false });
        try
        {
            Launcher.WaitFor(() => Entries(from).Any(e => Invite(e) == "https://discord.gg/pelvatra-sample"), 30, "presence with the invite");
            string window = null;
            // Only a window that appeared after the start belongs to this program.
            Launcher.WaitFor(() => (window = Windows().Except(before).FirstOrDefault()) != null, 10, "window");
            // Clicks a fixed point inside the new window, where the test expects the close button.
            Process.Start("xdotool", "mousemove --window " + window + " 967 25 click 1").WaitForExit();
            Assert.True(program.WaitForExit(15000), "the program did not end");

            // Exactly one connection must have made a handshake; its id filters the entries that
            // follow.
            var connection = Assert.Single(Entries(from), e => e.ContainsKey("handshake"))["conn"];
            Func<IEnumerable<Dictionary<string, object>>> mine = () => Entries(from).Where(e => e["conn"].Equals(connection));
            Assert.Equal("https://discord.gg/pelvatra-sample", mine().Select(Invite).Last(i => i != null));
            // A closing entry on that connection shows the presence was cleared as the program
            // ended.
            Launcher.WaitFor(() => mine().Any(e => e.ContainsKey("closed")), 10, "cleared presence");
        }
        finally
        {
            // Kills the program if an assertion failed before it had ended.
            if (!program.HasExited)
                program.Kill();
        }
    }
}
