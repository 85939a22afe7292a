using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Management.Deployment;
using Microsoft.Win32;
using Windows.ApplicationModel;
using System.Xml;


namespace MetroLibrary
{
    public class MetroAppSearcher : IMetroSearcher
    {
        /// <summary>
        /// Per-app record; as a struct it is copied on return and on dictionary reads, so the
        /// builder fills a local copy completely before adding it.
        /// </summary>
        private struct MetroInfo
        { public string name;
          public string fullName;
          public string launchCode;
          public string iconPath;
          public string background;
          public string executable;
          public string entryPoint;
        
        }
        /// <summary>
        /// Keys run from 0 to Count-1 in insertion order because each entry is added under the
        /// current Count; indices can shift when the list is rebuilt.
        /// </summary>
        private Dictionary<int, MetroInfo> _appList;

        public MetroAppSearcher()
        {
            // The constructor does the full package scan plus the registry and manifest reads, so
            // creating an instance blocks until they finish.
            GetInstalledMetroAppList();
        }

        public int GetCount()
        {
            return _appList.Count;
        }

        public string GetMetroName(int iIndex)
        {
            // Each getter uses the dictionary indexer, so an index outside 0 to Count-1 throws
            // KeyNotFoundException rather than returning null.
            return _appList[iIndex].name;
        }
        public string GetMetroFullName(int iIndex)
        {
            return _appList[iIndex].fullName;
        }
        public string GetMetroLaunchCode(int iIndex)
        {
            return _appList[iIndex].launchCode;
        }
        public string GetMetroIconPath(int iIndex)
        {
            return _appList[iIndex].iconPath;
        }
        public string GetMetroBackground(int iIndex)
        {
            return _appList[iIndex].background;
        }
        public string GetMetroExecutable(int iIndex)
        {
            return _appList[iIndex].executable;
        }
        public string GetMetroEntryPoint(int iIndex)
        {
            return _appList[iIndex].entryPoint;
        }

        /// <summary>
        /// Rebuilds the list from scratch; because it is public, calling it again refreshes the
        /// snapshot and may renumber every app.
        /// </summary>
        public void GetInstalledMetroAppList()
        {
            // Any previous list is cleared and dropped before a fresh one replaces it.
            if(_appList!=null)
            {
                _appList.Clear();
                _appList = null;
            }
            _appList = new Dictionary<int, MetroInfo>();
            var pm = new PackageManager();
            var packages = pm.FindPackagesForUser("");     //FindPackagesForUser("") 这个函数比较费时间
            foreach (Package package in packages)
            {
                try
                {
                    // Packages with no AppUserModelId in the registry get a null code and are
                    // skipped without their manifest being read.
                    string launchCode = GetLaunchCode(package);
                    if (!string.IsNullOrEmpty(launchCode))
                    {
                        string dirPath = package.InstalledLocation.Path;
                        MetroInfo oInfo = GetMetroBaseInfo(dirPath);
                        // The short name always comes from the package identity, replacing the
                        // empty value set by the manifest reader.
                        oInfo.name = package.Id.Name;
                        // Without a DisplayName, the short package name doubles as the display
                        // name; literal names without ms-resource pass through unchanged.
                        if (string.IsNullOrEmpty(oInfo.fullName))
                        {
                            oInfo.fullName = package.Id.Name;
                        }
                        else
                        {
                            if(oInfo.fullName.Contains("ms-resource"))
                            {
                                if(oInfo.fullName.Contains("ms-resource:///"))
                                {
                                    string subName = oInfo.fullName.Replace("ms-resource://", "");
                                    oInfo.fullName = "@{" + package.Id.FullName + "?ms-resource://" + package.Id.Name + subName + "}";
                                }
                                else if (oInfo.fullName.Contains("ms-resource://"))
                                {
                                    // The value already names an authority after the double slash,
                                    // so it is wrapped whole.
                                    oInfo.fullName = "@{" + package.Id.FullName + "?" + oInfo.fullName+ "}";
                                }
                                else
                                {
                                    string subName = "/Resources/"+oInfo.fullName.Replace("ms-resource:", "");
                                    oInfo.fullName = "@{" + package.Id.FullName + "?ms-resource://" +package.Id.Name + subName + "}";
                                }
                                
                            }                            
                        }
                        if(!string.IsNullOrEmpty(oInfo.iconPath))
                        {
                            // Files/Assets/WindowsInstall.scale-100.png
                            oInfo.iconPath = "@{" + package.Id.FullName + "?ms-resource://" + package.Id.Name  + "/Files/" + oInfo.iconPath + "}";
                        }
                        oInfo.launchCode = launchCode;
                        // Using Count as the key keeps keys contiguous even when earlier packages
                        // were skipped.
                        _appList.Add(_appList.Count,oInfo);
                    }
                }
                catch (Exception)
                {

                    // A failure for one package, such as an unreadable install location or
                    // manifest, drops only that package, and the scan goes on.
                    continue;
                }
            }
            // Writes each key with its record to the console.
            foreach (KeyValuePair<int, MetroInfo> pair in _appList)
            {
                Console.WriteLine("{0}, {1}", pair.Key, pair.Value);
            }
        }
        /// <summary>
        /// 获得应用的AppUserModelID的辅助方法
        /// </summary>
        /// <param name="package">包</param>
        /// <returns></returns>
        private string GetLaunchCode(Windows.ApplicationModel.Package package)
        {
            // Stays null when the key is missing, when no subkey has the value, or when any
            // registry error occurs, since the empty catch swallows it.
            string launchCode = null;
            try
            {
                // Looks under HKEY_CLASSES_ROOT\ActivatableClasses\Package\<full name>\Server and
                // takes the first non-empty AppUserModelId among its subkeys, in the order
                // GetSubKeyNames returns them.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(string.Format("ActivatableClasses\\Package\\{0}\\Server\\", package.Id.FullName)))
                {
                    if (key != null)
                    {
                        string[] subkeyNames = key.GetSubKeyNames();
                        foreach (string subkeyName in subkeyNames)
                        {
                            using (RegistryKey serverKey = key.OpenSubKey(subkeyName))
                            {
                                // The empty-string default means a subkey without the value is
                                // passed over instead of ToString being called on null.
                                string aumid = serverKey.GetValue("AppUserModelId", "").ToString();
                                if (!string.IsNullOrEmpty(aumid))
                                {
                                    launchCode = aumid;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                
            }            
            return launchCode;
        }
        /// <summary>
        /// 获取应用AppxManifest.xml文件解析后获取的信息
        /// </summary>
        /// <param name="dirPath">应用路径</param>
        /// <returns></returns>
        private MetroInfo GetMetroBaseInfo(string dirPath)
        {
            // Every field starts as an empty string, so the caller's IsNullOrEmpty checks and the
            // getters see empty rather than null for attributes the manifest lacks.
            var oInfo = new MetroInfo();
            oInfo.name = "";
            oInfo.fullName = "";
            oInfo.launchCode = "";
            oInfo.iconPath = "";
            oInfo.background = "";
            oInfo.executable = "";
            oInfo.entryPoint = "";

            
            string xmlpath = dirPath + "\\AppxManifest.xml";
            //创建一个XmlDocument对象
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities.
            xmldoc.XmlResolver = null;
            // Load throws if the manifest is missing or malformed; the caller's catch then skips
            // the package.
            xmldoc.Load(xmlpath);
            
            string retValue = null;
            // Names are compared with any prefix included, so only unprefixed Package,
            // Applications and Application match, while Contains also admits prefixed forms such
            // as uap:VisualElements.
            foreach(XmlNode node1 in xmldoc.ChildNodes)
            {
                if(node1.Name == "Package")
                {
                    foreach (XmlNode node2 in node1.ChildNodes)
                    {
                        if (node2.Name == "Applications")
                        {
                            foreach (XmlNode node3 in node2.ChildNodes)
                            {
                                if (node3.Name == "Application")
                                {
                                    // Executable and EntryPoint are copied from every Application
                                    // visited, so a later Application can overwrite them until the
                                    // search stops.
                                    foreach (XmlAttribute attri in node3.Attributes)
                                    {
                                        string name = attri.Name;
                                        if (name == "Executable")
                                        {
                                            oInfo.executable = attri.Value;
                                        }
                                        else if (name == "EntryPoint")
                                        {
                                            oInfo.entryPoint = attri.Value;
                                        }
                                    }
                                    foreach (XmlNode node4 in node3.ChildNodes)
                                    {
                                        if (node4.Name.Contains("VisualElements"))
                                        {
                                            foreach (XmlAttribute attri in node4.Attributes)
                                            {
                                                string name = attri.Name;
                                                if (name == "DisplayName")
                                                {
                                                    oInfo.fullName = attri.Value;
                                                }
                                                else if (name == "BackgroundColor")
                                                {
                                                    oInfo.background = attri.Value;
                                                }
                                                // This if chain is separate from the
                                                // DisplayName/BackgroundColor one; whichever of the
                                                // three logo attributes comes last in attribute
                                                // order sets the icon path.
                                                if (name == "Square30x30Logo")
                                                {
                                                    oInfo.iconPath = attri.Value;
                                                }
                                                else if (name == "Square150x150Logo")
                                                {
                                                    oInfo.iconPath = attri.Value;
                                                }
                                                else if (name == "Logo")
                                                {
                                                    oInfo.iconPath = attri.Value;
                                                }
                                            }
                                            // Once this holds a non-empty display name, the
                                            // cascade of breaks ends all four loops, so the first
                                            // Application whose VisualElements has a DisplayName
                                            // decides the record.
                                            retValue = oInfo.fullName;
                                        }
                                        if (!string.IsNullOrEmpty(retValue))
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (!string.IsNullOrEmpty(retValue))
                                {
                                    break;
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(retValue))
                        {
                            break;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(retValue))
                {
                    break;
                }
            }
            // A record is returned even when nothing matched, with every field left empty.
            return oInfo;
        }


        /// <summary>
        /// 获得DisplayName的辅助方法
        /// </summary>
        /// <param name="dirPath">应用路径</param>
        /// <param name="name">名称标识</param>
        /// <returns></returns>
        private string GetDisplayName(string dirPath,string name)
        {
            // Walks the manifest the same way as the base-info reader but returns only the first
            // non-empty VisualElements DisplayName, or null if none is found.
            string xmlpath = dirPath + "\\AppxManifest.xml";
            //创建一个XmlDocument对象
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.Load(xmlpath);

            string retValue = null;
            foreach (XmlNode node1 in xmldoc.ChildNodes)
            {
                if (node1.Name == "Package")
                {
                    foreach (XmlNode node2 in node1.ChildNodes)
                    {
                        if (node2.Name == "Applications")
                        {
                            foreach (XmlNode node3 in node2.ChildNodes)
                            {
                                if (node3.Name == "Application")
                                {
                                    foreach (XmlNode node4 in node3.ChildNodes)
                                    {
                                        if (node4.Name.Contains("VisualElements"))
                                        {
                                            retValue = node4.Attributes["DisplayName"].Value;
                                        }
                                        if (!string.IsNullOrEmpty(retValue))
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (!string.IsNullOrEmpty(retValue))
                                {
                                    break;
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(retValue))
                        {
                            break;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(retValue))
                {
                    break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns the Id attribute of the first Application that has a non-empty one, or null when
        /// none does, using the same prefix-sensitive manifest walk.
        /// </summary>
        private string GetApplicationId(string dirPath)
        {
            string xmlpath = dirPath + "\\AppxManifest.xml";
            //创建一个XmlDocument对象
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.Load(xmlpath);

            string retValue = null;
            foreach (XmlNode node1 in xmldoc.ChildNodes)
            {
                if (node1.Name == "Package")
                {
                    foreach (XmlNode node2 in node1.ChildNodes)
                    {
                        if (node2.Name == "Applications")
                        {
                            foreach (XmlNode node3 in node2.ChildNodes)
                            {
                                if (node3.Name == "Application")
                                {
                                    // Checking for null first means an Application without an Id
                                    // is passed over rather than throwing.
                                    if (node3.Attributes["Id"] != null)
                                    {
                                        retValue = node3.Attributes["Id"].Value;
                                        if (!string.IsNullOrEmpty(retValue))
                                        {
                                            break;
                                        }
                                    }

                                }
                                if (!string.IsNullOrEmpty(retValue))
                                {
                                    break;
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(retValue))
                        {
                            break;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(retValue))
                {
                    break;
                }
            }
            return retValue;
        }
    }
}
