using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using TalraTec;

namespace Install
{
    /// <summary>
    /// Does the installer host's part: turns /key=value arguments into an InstallContext (parsed
    /// here, as Mono's InstallContext keeps each argument whole), then
    /// runs InstallerCustomAction's Install, or Uninstall with /u. assemblypath, which the host
    /// sets to the installed exe, is TalraTec.exe beside this program unless given.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var context = new InstallContext(null, new string[0]);
            foreach (string arg in args.Where(a => a != "/u"))
            {
                string[] pair = arg.TrimStart('/').Split(new[] { '=' }, 2);
                context.Parameters[pair[0]] = pair.Length > 1 ? pair[1] : "";
            }
            if (!context.Parameters.ContainsKey("assemblypath"))
                context.Parameters["assemblypath"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TalraTec.exe");

            using (var installer = new InstallerCustomAction { Context = context })
            {
                if (args.Contains("/u"))
                    installer.Uninstall(new Hashtable());
                else
                    installer.Install(new Hashtable());
            }
        }
    }
}
