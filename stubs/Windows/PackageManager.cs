// Stand-in for the Windows Runtime package manager API: it reads installed packages from the
// folders under WINDOWSAPPS (or ~/WindowsApps), one folder a package named by its full name.
using System;
using System.Collections.Generic;
using System.IO;
using Windows.ApplicationModel;
using Windows.Storage;

namespace Windows.Management.Deployment
{
    /// <summary>
    /// Lists the packages installed for the current user, read afresh at each call.
    /// </summary>
    public class PackageManager
    {
        /// <summary>
        /// "" is the current user, the only user the stand-in has.
        /// </summary>
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            string root = Environment.GetEnvironmentVariable("WINDOWSAPPS");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "WindowsApps");
            }
            var packages = new List<Package>();
            if (Directory.Exists(root))
            {
                foreach (string dir in Directory.GetDirectories(root))
                {
                    packages.Add(new Package(dir));
                }
            }
            return packages;
        }
    }
}

namespace Windows.ApplicationModel
{
    /// <summary>
    /// An installed package: its folder, named Name_Version_Architecture_ResourceId_PublisherId.
    /// </summary>
    public class Package
    {
        internal Package(string dirPath)
        {
            string fullName = Path.GetFileName(dirPath);
            string[] fields = fullName.Split('_');
            Id = new PackageId
            {
                Name = fields[0],
                FullName = fullName
            };
            InstalledLocation = new StorageFolder { Path = dirPath };
        }

        public PackageId Id { get; private set; }
        public StorageFolder InstalledLocation { get; private set; }
    }

    /// <summary>
    /// The names of a package, taken from its folder name.
    /// </summary>
    public class PackageId
    {
        public string Name { get; internal set; }
        public string FullName { get; internal set; }
    }
}

namespace Windows.Storage
{
    /// <summary>
    /// A folder on disk.
    /// </summary>
    public class StorageFolder
    {
        public string Path { get; internal set; }
    }
}
