/*
 * Exercises Installer1's Install and Uninstall against HKLM. The constructor records, for each of
 * three key paths, the shallowest key not yet present. Dispose uninstalls and then deletes those
 * recorded keys, so only keys a test created are removed. Each test creates the Compact Framework
 * keys it needs to pick a case, runs Installer1 through Run with targetdir C:\App\, and uses Entry
 * to look for a subkey whose default value is the expected folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using Microsoft.Win32;
using Xunit;

namespace ConfigSetting.Tests
{
    // Runs Installer1 against the real Registry.LocalMachine, as an installer tool does.
    public class Installer1Tests : IDisposable
    {
        const String Folders = @"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders";
        const String Ce = @"SOFTWARE\Microsoft\.NETCompactFramework\v2.0.0.0\WindowsCE\AssemblyFoldersEx";
        const String Wow = @"SOFTWARE\Wow6432Node\Microsoft\.NETCompactFramework\v2.0.0.0\WindowsCE\AssemblyFoldersEx";
        const String Win32 = @"C:\App\Class Library\Win32";
        const String WinCE = @"C:\App\Class Library\WinCE";

        /// <summary>
        /// Shallowest keys absent before the test; Folders and Ce share SOFTWARE\Microsoft, so the
        /// same path can be listed twice.
        /// </summary>
        readonly List<String> created = new List<String>();

        public Installer1Tests()
        {
            foreach (String path in new[] { Folders, Ce, Wow })
            {
                String missing = FirstMissing(path);
                if (missing != null)
                {
                    created.Add(missing);
                }
            }
        }

        public void Dispose()
        {
            // Uninstall runs first so Installer1 removes its entries from keys that existed before
            // the test, which are kept.
            Run(i => i.Uninstall(new Hashtable()));
            foreach (String path in created)
            {
                // false keeps a duplicate or already removed path from throwing.
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }
        }

        /// <summary>
        /// For Ce with only SOFTWARE\Microsoft present, n = 3 yields
        /// SOFTWARE\Microsoft\.NETCompactFramework, whose tree holds everything a test can add
        /// below it; null means the whole path exists.
        /// </summary>
        static String FirstMissing(String path)
        {
            // SOFTWARE itself is left alone: Mono does not delete a key right under LocalMachine.
            String[] parts = path.Split('\\');
            for (int n = 2; n <= parts.Length; n++)
            {
                String part = String.Join(@"\", parts, 0, n);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(part))
                {
                    if (key == null)
                    {
                        return part;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A new Installer1 per call, disposed afterwards; the tests expect Win32 and WinCE to sit
        /// under this targetdir.
        /// </summary>
        static void Run(Action<Installer1> job)
        {
            using (Installer1 installer = new Installer1())
            {
                installer.Context = new InstallContext();
                installer.Context.Parameters["targetdir"] = @"C:\App\";
                job(installer);
            }
        }

        // The name of the subkey under parent whose default value is value, or null.
        static String Entry(String parent, String value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(parent))
            {
                if (key == null)
                {
                    return null;
                }
                foreach (String name in key.GetSubKeyNames())
                {
                    using (RegistryKey sub = key.OpenSubKey(name))
                    {
                        // value.Equals takes the object, so a subkey without a default value
                        // (null) simply does not match.
                        if (value.Equals(sub.GetValue(null)))
                        {
                            return name;
                        }
                    }
                }
                return null;
            }
        }

        static void Create(String path)
        {
            Registry.LocalMachine.CreateSubKey(path).Close();
        }

        [Fact]
        public void Install_without_Compact_Framework_records_only_Win32()
        {
            // No Compact Framework key is created, so neither may exist afterwards.
            Run(i => i.Install(new Hashtable()));

            Assert.NotNull(Entry(Folders, Win32));
            Assert.Null(Registry.LocalMachine.OpenSubKey(Ce));
            Assert.Null(Registry.LocalMachine.OpenSubKey(Wow));
        }

        [Fact]
        public void Install_records_WinCE_under_Compact_Framework_key()
        {
            Create(Ce);
            Create(Wow);

            Run(i => i.Install(new Hashtable()));

            Assert.NotNull(Entry(Ce, WinCE));
            // With both keys present, only the non-Wow6432Node key gets the entry.
            Assert.Null(Entry(Wow, WinCE));
        }

        [Fact]
        public void Install_records_WinCE_under_Wow6432Node_twin_when_only_it_exists()
        {
            Create(Wow);

            Run(i => i.Install(new Hashtable()));

            Assert.NotNull(Entry(Wow, WinCE));
            Assert.Null(Registry.LocalMachine.OpenSubKey(Ce));
        }

        [Fact]
        public void Uninstall_removes_every_entry_and_then_has_nothing_to_do()
        {
            // The first install sees only Wow, the second both, leaving WinCE entries under both
            // keys for Uninstall to remove.
            Create(Wow);
            Run(i => i.Install(new Hashtable()));
            Create(Ce);
            Run(i => i.Install(new Hashtable()));

            Run(i => i.Uninstall(new Hashtable()));

            Assert.Null(Entry(Folders, Win32));
            Assert.Null(Entry(Ce, WinCE));
            Assert.Null(Entry(Wow, WinCE));
            // A second Uninstall with nothing left must not throw.
            Run(i => i.Uninstall(new Hashtable()));
        }
    }
}
