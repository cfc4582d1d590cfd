// Game-client stand-in, served as app\Dofus.exe: it records each start (process id, arguments,
// folder) in started.log beside itself, then keeps running like a game until it is ended.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

static class Program
{
    static void Main(string[] args)
    {
        // Mono takes the base directory up to the last '/', so a path with backslashes (as the
        // launcher gives it) is read through Path, which knows both separators.
        string folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        File.AppendAllText(Path.Combine(folder, "started.log"),
            Process.GetCurrentProcess().Id + "|" + string.Join(" ", args) + "|" + folder + Environment.NewLine);
        Thread.Sleep(Timeout.Infinite);
    }
}
