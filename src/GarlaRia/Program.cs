using Pelvatra.Properties;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace GarlaRia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Hooked before any form is created, so the first request for either library is
            // answered from embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveEmbeddedDll;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(CreateForm());
        }

        // Mono loads the types that a method uses when it compiles it, so Form1 and its DiscordRPC
        // fields stay out of Main, which runs before the hook above is in place.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Form CreateForm()
        {
            return new Form1();
        }

        private static Assembly ResolveEmbeddedDll(object sender, ResolveEventArgs args)
        {
            // Only the simple name is compared; version, culture and key token are ignored.
            string dllName = new AssemblyName(args.Name).Name;

            if (dllName == "DiscordRPC")
            {
                return Assembly.Load(Resources.DiscordRPC);
            }

            if (dllName == "Newtonsoft.Json")
            {
                return Assembly.Load(Resources.Newtonsoft_Json);
            }

            // Null leaves other assemblies to normal loading failure.
            return null;
        }
    }
}
