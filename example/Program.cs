// Does the installer tool's part for ConfigSetting.dll: "/name=value" arguments become the
// installer's context, "/u" uninstalls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // One context is shared by every installer run below, so all of them see the same
            // parameters.
            InstallContext context = new InstallContext();
            bool uninstall = false;
            foreach (String arg in args)
            {
                int eq = arg.IndexOf('=');
                if (arg == "/u")
                {
                    uninstall = true;
                }
                else if (arg.StartsWith("/") && eq > 0)
                {
                    // For "/name=value", eq is 5, giving key Substring(1, 4) = "name" and value
                    // "value"; arguments with no leading "/" or no "=" are ignored.
                    context.Parameters[arg.Substring(1, eq - 1)] = arg.Substring(eq + 1);
                }
            }

            // Only exported types of Installer1's assembly marked RunInstaller(true) are run; each
            // needs a public parameterless constructor and must derive from Installer, or the cast
            // fails.
            foreach (Type type in typeof(ConfigSetting.Installer1).Assembly.GetExportedTypes())
            {
                RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (run == null || !run.RunInstaller)
                {
                    continue;
                }
                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = context;
                // Each installer gets a fresh state table, so Uninstall does not see what Install
                // stored.
                Hashtable state = new Hashtable();
                if (uninstall)
                {
                    installer.Uninstall(state);
                    continue;
                }
                // If Install or Commit throws, that installer is rolled back with the same state
                // and the rethrow ends the loop; installers that finished earlier stay installed.
                try
                {
                    installer.Install(state);
                    installer.Commit(state);
                }
                catch
                {
                    installer.Rollback(state);
                    throw;
                }
            }
        }
    }
}
