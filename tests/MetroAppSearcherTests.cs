/*
 * Each test creates package folders under a fresh temp directory that WINDOWSAPPS points to and
 * writes an AppxManifest.xml into each from a template. It registers most of them under
 * ActivatableClasses in HKEY_CLASSES_ROOT, then builds a MetroAppSearcher and checks its count and
 * per-index fields. Dispose removes the registry keys and the folder. Apps are looked up by name
 * rather than by index, since directory enumeration order is not fixed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace MetroLibrary.Tests
{
    /// <summary>
    /// Jobs 1 and 2, through the stand-in package manager and Mono's registry. Every test here
    /// sets WINDOWSAPPS, which is one value for the whole process, so they stay in one class.
    /// </summary>
    public class MetroAppSearcherTests : IDisposable
    {
        /// <summary>
        /// {0} is the package name, reused for Executable and EntryPoint; {1} is raw attribute text
        /// placed inside uap:VisualElements. Application Id "App" matches the "!App" suffix and the
        /// "App.Server" key that Install writes.
        /// </summary>
        private const string Manifest =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<Package xmlns=\"http://schemas.microsoft.com/appx/manifest/foundation/windows10\"" +
            " xmlns:uap=\"http://schemas.microsoft.com/appx/manifest/uap/windows10\">\n" +
            "  <Applications>\n" +
            "    <Application Id=\"App\" Executable=\"{0}.exe\" EntryPoint=\"{0}.App\">\n" +
            "      <uap:VisualElements {1} />\n" +
            "    </Application>\n" +
            "  </Applications>\n" +
            "</Package>\n";

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        private readonly string _appsDir = Path.Combine(Path.GetTempPath(), "WindowsApps-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Thirteen hex characters shared by every package of one test, used in both the folder
        /// name and the AppUserModelId.
        /// </summary>
        private readonly string _publisherId = Guid.NewGuid().ToString("N").Substring(0, 13);
        /// <summary>
        /// Only these full names get registry keys, so Dispose deletes nothing else.
        /// </summary>
        private readonly List<string> _registered = new List<string>();

        public MetroAppSearcherTests()
        {
            Directory.CreateDirectory(_appsDir);
            Environment.SetEnvironmentVariable("WINDOWSAPPS", _appsDir);
        }

        public void Dispose()
        {
            foreach (string fullName in _registered)
            {
                // Passing false means a key that is already gone does not throw.
                Registry.ClassesRoot.DeleteSubKeyTree("ActivatableClasses\\Package\\" + fullName, false);
            }
            Directory.Delete(_appsDir, true);
        }

        /// <summary>
        /// Installs a package folder with a manifest and, when registered, its AppUserModelId.
        /// </summary>
        private string Install(string name, string visualElements, bool registered = true)
        {
            string fullName = name + "_1.0.0.0_x64__" + _publisherId;
            string dir = Path.Combine(_appsDir, fullName);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "AppxManifest.xml"), string.Format(Manifest, name, visualElements));
            if (registered)
            {
                _registered.Add(fullName);
                // Unregistered packages get no key; the first test expects them to be left out of
                // the list.
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("ActivatableClasses\\Package\\" + fullName + "\\Server\\App.Server"))
                {
                    // The first test expects exactly this string as the launch code.
                    key.SetValue("AppUserModelId", name + "_" + _publisherId + "!App");
                }
            }
            return fullName;
        }

        private static Dictionary<string, int> IndexByName(IMetroSearcher searcher)
        {
            var indexes = new Dictionary<string, int>();
            for (int i = 0; i < searcher.GetCount(); i++)
            {
                // Add throws on a duplicate name, so an app listed twice fails the test here.
                indexes.Add(searcher.GetMetroName(i), i);
            }
            return indexes;
        }

        [Fact]
        public void ListsRegisteredAppsWithTheirSevenFields()
        {
            string notes = Install("Contoso.Notes", "DisplayName=\"Notes\" BackgroundColor=\"#0078D7\" Square150x150Logo=\"Assets\\Logo.png\"");
            Install("Contoso.Paint", "DisplayName=\"Paint\"");
            Install("Contoso.Unregistered", "DisplayName=\"Unregistered\"", false);
            string broken = Install("Contoso.Broken", "DisplayName=\"Broken\"");
            // Overwrites the manifest with unclosed XML; Broken must then be dropped, leaving a
            // count of 2 (Notes and Paint), since Unregistered has no key.
            File.WriteAllText(Path.Combine(_appsDir, broken, "AppxManifest.xml"), "<Package><Applications>");

            IMetroSearcher searcher = new MetroAppSearcher();

            Assert.Equal(2, searcher.GetCount());
            var indexes = IndexByName(searcher);
            Assert.Contains("Contoso.Paint", indexes.Keys);
            int i = indexes["Contoso.Notes"];
            Assert.Equal("Notes", searcher.GetMetroFullName(i));
            Assert.Equal("Contoso.Notes_" + _publisherId + "!App", searcher.GetMetroLaunchCode(i));
            Assert.Equal("@{" + notes + "?ms-resource://Contoso.Notes/Files/Assets\\Logo.png}", searcher.GetMetroIconPath(i));
            Assert.Equal("#0078D7", searcher.GetMetroBackground(i));
            Assert.Equal("Contoso.Notes.exe", searcher.GetMetroExecutable(i));
            Assert.Equal("Contoso.Notes.App", searcher.GetMetroEntryPoint(i));
            // An index equal to the count is out of range and must raise KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => searcher.GetMetroName(searcher.GetCount()));
        }

        [Fact]
        public void BuildsDisplayNamesAndIconPaths()
        {
            string plain = Install("Plain", "DisplayName=\"Plain App\" Logo=\"Logo.png\"");
            Install("Empty", "DisplayName=\"\"");
            string shortRes = Install("ShortRes", "DisplayName=\"ms-resource:AppName\"");
            string tripleSlash = Install("TripleSlash", "DisplayName=\"ms-resource:///Resources/AppName\"");
            string qualified = Install("Qualified", "DisplayName=\"ms-resource://Qualified/Resources/AppName\"");

            IMetroSearcher searcher = new MetroAppSearcher();
            var indexes = IndexByName(searcher);

            Assert.Equal("Plain App", searcher.GetMetroFullName(indexes["Plain"]));
            // An empty DisplayName falls back to the package name.
            Assert.Equal("Empty", searcher.GetMetroFullName(indexes["Empty"]));
            Assert.Equal("@{" + shortRes + "?ms-resource://ShortRes/Resources/AppName}", searcher.GetMetroFullName(indexes["ShortRes"]));
            Assert.Equal("@{" + tripleSlash + "?ms-resource://TripleSlash/Resources/AppName}", searcher.GetMetroFullName(indexes["TripleSlash"]));
            Assert.Equal("@{" + qualified + "?ms-resource://Qualified/Resources/AppName}", searcher.GetMetroFullName(indexes["Qualified"]));
            // With no Square150x150Logo, Logo is used.
            Assert.Equal("@{" + plain + "?ms-resource://Plain/Files/Logo.png}", searcher.GetMetroIconPath(indexes["Plain"]));
            // With no logo attribute at all, the icon path is an empty string.
            Assert.Equal("", searcher.GetMetroIconPath(indexes["Empty"]));
        }

        [Fact]
        public void ScanAgainShowsInstallsAndRemovals()
        {
            string old = Install("Contoso.Old", "DisplayName=\"Old\"");
            var searcher = new MetroAppSearcher();
            Assert.Contains("Contoso.Old", IndexByName(searcher).Keys);

            Install("Contoso.New", "DisplayName=\"New\"");
            Directory.Delete(Path.Combine(_appsDir, old), true);
            // Calling this on the same instance rescans, so the new package appears and the
            // deleted one is gone.
            searcher.GetInstalledMetroAppList();

            var indexes = IndexByName(searcher);
            Assert.Contains("Contoso.New", indexes.Keys);
            Assert.DoesNotContain("Contoso.Old", indexes.Keys);
        }
    }
}
