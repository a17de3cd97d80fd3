/*
 * Builds a controller disk, and optionally an image file, from a controller backup by driving a
 * COM RobotDisk service on a worker thread. InitiateDiskService stores the inputs and starts
 * DoDiskService. DoDiskService reads the backup, resolves each required product to an .rmf
 * manifest with FindDistributionPackage, queues packages and generated xml and cmd files, waits
 * for a writable disk, then writes. Progress goes out through IStatusUpdate and GetPercentage, and
 * StopService ends a run. The Id_Version manifest cache can be saved and reloaded between runs
 * with StoreCache and RestoreCache.
 */
using DRAVEVIO.Robotics.RobInstallManager.Interop.RobotDiskLib;
using OptionManager;
using Microsoft.Win32;
using System.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using System.Runtime;

namespace DRAVEVIO.Robotics.RIM.DiskAccess
{
    /// <summary>   
    /// Uses the robotdisk.dll to produce a new controller version for floppy disk and cd
    /// </summary>  
    public class DiskFromBackup
    {
        /// <summary>
        /// Set by StopService and reset by InitiateDiskService; the worker checks it between steps
        /// and in every disk wait loop, so a run can end early.
        /// </summary>
        private bool _kill;
        private string _systemName;
        /// <summary>
        /// Controller path of the RobotWare or BootServer product folder, e.g.
        /// SYS1/PRODUCTS/RobotWare_6.05; set by AddProductFiles and written into startup.cmd.
        /// </summary>
        private string _rwDir;
        /// <summary>
        /// _systemDir is the disk path of the system folder with a leading backslash;
        /// _ctrlSystemDir is the bare system name, used in controller paths with forward slashes.
        /// </summary>
        private string _systemDir, _ctrlSystemDir;
        private string _internalDir;
        private string _productDir;
        private string _ctrlProductDir;
        /// <summary>
        /// SetStatus is called on the worker thread, not on the thread that called
        /// InitiateDiskService.
        /// </summary>
        private readonly IStatusUpdate _cbIf;
        /// <summary>
        /// Cast to Platform in AddProductFiles to pick media entries, and compared with
        /// RCSimulation to set CONTROLLER_TYPE in startup.cmd.
        /// </summary>
        private PlatformType _platform;
        /// <summary>
        /// Product folders, searched in list order for each required product.
        /// </summary>
        private List<string> _productsPaths = new List<string>();
        private string _backupPath;
        /// <summary>
        /// Worker running DoDiskService; null when no run was started or after StopService.
        /// </summary>
        private Thread _thr;
        /// <summary>
        /// Name_Version of each required product that could not be found or queued, using the
        /// requested version text, e.g. BootServer_*.
        /// </summary>
        private readonly List<string> _missingProducts = new List<string>();
        /// <summary>
        /// Pairs a manifest path with its parsed reader. Serialization stores only the path, and
        /// deserializing parses the file again through ProductManifestFileReader.
        /// </summary>
        [Serializable]
        private class RmfFileAndReader : ISerializable
        {
            public string fileName;
            public OptionManager.ProductManifestReader reader;

            public RmfFileAndReader(SerializationInfo info, StreamingContext context)
            {
                fileName = info.GetString("file");
                reader = OptionManager.ProductManifestReader.ProductManifestFileReader(fileName);
            }

            public RmfFileAndReader(string name, OptionManager.ProductManifestReader reader)
            {
                this.reader = reader;
                fileName = name;
            }

            void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("file", fileName);
            }
        };
        /// <summary>
        /// Manifests found so far, keyed by the manifest's own Id_Version. Only manifests whose
        /// first package file exists are stored. A "*" search clears the cache first, so a lookup
        /// with "*" never hits it.
        /// </summary>
        private Dictionary<string, RmfFileAndReader> _prodRmfCache = new Dictionary<string, RmfFileAndReader>();
        /// <summary>
        /// Manifest paths already parsed since the last clear. A listed path is skipped on later
        /// scans until RestoreCache, a "*" search or a failed AddProductFiles removes it.
        /// </summary>
        private readonly List<string> _prodRmfCacheScanned = new List<string>();
        private readonly List<string> _prevProdPaths = new List<string>();
        /// <summary>
        /// Created by the worker in DoDiskService and also used from other threads by StopService
        /// and GetPercentage; null until the worker creates it.
        /// </summary>
        private RobotDisk _diskService;
        /// <summary>
        /// Version of the RobotWare or BootServer product queued last; it picks the form of the
        /// restore_backup command in DoDiskService.
        /// </summary>
        private Version _robotWareVersion;

        /// <summary>
        /// Writes the cache as an Int32 count followed by key and file path strings, leaving the
        /// stream open. Only paths are stored, not readers. RestoreCache reads exactly this layout,
        /// so the two must change together.
        /// </summary>
        public void StoreCache(Stream stream)
        {
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(_prodRmfCache.Count);
                foreach (var entry in _prodRmfCache)
                {
                    writer.Write(entry.Key);
                    writer.Write(entry.Value.fileName);
                }
            }
        }

        public void RestoreCache(Stream stream)
        {
            // Clearing the scanned list lets the next search parse every manifest again, including
            // ones the restored cache lacks.
            _prodRmfCacheScanned.Clear();
            try
            {
                // Built aside and swapped in only after the whole stream has been read, so a read
                // failure never leaves a partial cache.
                var cache = new Dictionary<string, RmfFileAndReader>();
                using (BinaryReader cacheReader = new BinaryReader(stream, Encoding.UTF8, true))
                {
                    int count = cacheReader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        string key = cacheReader.ReadString();
                        string file = cacheReader.ReadString();
                        cache[key] = new RmfFileAndReader(file, OptionManager.ProductManifestReader.ProductManifestFileReader(file));
                    }
                }
                _prodRmfCache = cache;
            }
            catch (Exception)
            {
                // Any failure, such as a truncated stream or a manifest that no longer parses,
                // discards the whole restored cache.
                _prodRmfCache = new Dictionary<string, RmfFileAndReader>();
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public DiskFromBackup(IStatusUpdate cbIf)
        {
            _cbIf = cbIf;
        }

        /// <summary>
        /// Looks in base_dir and its direct subfolders for a manifest of product id. An exact
        /// version returns the first match, and version "*" returns the newest match above
        /// minVersion. Every readable manifest whose first package file exists is cached along the
        /// way, whatever its id. Returns null when nothing matches; foundVersion is set only on a
        /// match. Errors from listing base_dir's subfolders are not caught here.
        /// </summary>
        private RmfFileAndReader FindDistributionPackage(string base_dir, string id, string version, Version minVersion, out Version foundVersion)
        {
            string base_id_version = id + "_" + version;
            foundVersion = null;
            // A "*" search starts from an empty cache and an empty scanned list, so every manifest
            // is parsed and compared; otherwise files scanned in earlier searches would be
            // skipped.
            if (version == "*")
            {
                _prodRmfCacheScanned.Clear();
                _prodRmfCache.Clear();
            }
            if (_prodRmfCache.ContainsKey(base_id_version))
            {
                // A cached entry is trusted only while its file exists; a stale entry is dropped
                // and the folders are scanned again.
                if (File.Exists(_prodRmfCache[base_id_version].fileName))
                {
                    foundVersion = new Version(version);
                    return _prodRmfCache[base_id_version];
                }
                _prodRmfCache.Remove(base_id_version);
            }

            var paths = new List<string>();
            RmfFileAndReader newest = null;

            var dirs = Directory.EnumerateDirectories(base_dir);
            // A listing error for one folder is ignored, so the other folders are still searched.
            try
            {
                paths.AddRange(Directory.EnumerateFiles(base_dir, "*.rmf", SearchOption.TopDirectoryOnly));
            }
            catch (Exception)
            {
            }
            foreach (var dir in dirs)
            {
                try
                {
                    paths.AddRange(Directory.EnumerateFiles(dir, "*.rmf", SearchOption.TopDirectoryOnly));
                }
                catch (Exception)
                {
                }
            }

            foreach (var p in paths)
            {
                if (!_prodRmfCacheScanned.Contains(p))
                {
                    _prodRmfCacheScanned.Add(p);
                    // A manifest that cannot be read is skipped.
                    OptionManager.ProductManifestReader reader;
                    try
                    {
                        reader = OptionManager.ProductManifestReader.ProductManifestFileReader(p);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    string rmf_id_version = reader.ProductInfo.Id + "_" + reader.ProductInfo.Version;
                    // A manifest is cached only if its Id_Version is new and the package named by
                    // its first media entry exists beside it; with duplicates, the first path
                    // scanned wins.
                    if (!_prodRmfCache.ContainsKey(rmf_id_version) && reader.MediaInfo.MediaContextInfo.Any() &&
                        File.Exists(Path.Combine(Path.GetDirectoryName(p), reader.MediaInfo.MediaContextInfo.First().RobotPackageName)))
                    {
                        try
                        {
                            _prodRmfCache[rmf_id_version] = new RmfFileAndReader(p, reader);
                            Version rmfVersion = new Version(reader.ProductInfo.Version);
                            if (reader.ProductInfo.Id == id)
                            {
                                // With "*" a match must be strictly newer than minVersion, and the
                                // newest match is returned. For example, with minVersion 6.05, a
                                // found 6.05 is skipped and 6.06 is returned.
                                if (reader.ProductInfo.Version == version ||
                                    (minVersion != null && version == "*" && rmfVersion > minVersion))
                                {
                                    foundVersion = rmfVersion;
                                    if (version != "*")
                                    {
                                        return _prodRmfCache[rmf_id_version];
                                    }
                                    // Raising minVersion means a later match replaces this one
                                    // only if it is newer; e.g. 6.06 found before 6.05 stays the
                                    // result.
                                    newest = _prodRmfCache[rmf_id_version];
                                    minVersion = rmfVersion;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // Exact matches return inside the loop, so only a "*" search reaches here with a
            // match; otherwise this is null.
            return newest;
        }

        /// <summary>
        /// Blocks until the user removes any present disk and then inserts a writable one, polling
        /// every 200 ms and reporting REMOVE_DISK, INSERT_DISK or DISK_WRITE_PROT. Removal comes
        /// first, so a disk already in the drive must be taken out and put back. A read-only disk
        /// must be removed, and the cycle starts again. _kill ends every wait, returning without a
        /// writable disk.
        /// </summary>
        private void MakeSureDiskIsCorrect()
        {
            // verify that disk is not write protected
            bool repeat;
            do
            {
                repeat = false;

                while (_diskService.DiskPresent() && !_kill)
                {
                    _cbIf.SetStatus(StateT.WAITING, Status.REMOVE_DISK);
                    Thread.Sleep(200);
                }
                while (!_diskService.DiskPresent() && !_kill)
                {
                    _cbIf.SetStatus(StateT.WAITING, Status.INSERT_DISK);
                    Thread.Sleep(200);
                }
                _diskService.DiskIsRO();
                if (_diskService.DiskIsRO())
                {
                    repeat = true;
                    while (_diskService.DiskPresent() && !_kill)
                    {
                        _cbIf.SetStatus(StateT.WAITING, Status.DISK_WRITE_PROT);
                        Thread.Sleep(200);
                    }
                }
            } while (repeat && !_kill);
        }

        /// <summary>
        /// Queues every file under backinfo\license, subfolders included, into the system's
        /// internal\license folder by file name alone. Returns the serial number of the last
        /// controller license read, or null if there is none. Files that cannot be parsed are still
        /// queued.
        /// </summary>
        private string FindControllerId()
        {
            string ctrl_id = null;
            foreach (var license_file in Directory.EnumerateFiles(Path.Combine(_backupPath, "backinfo", "license"), "*", SearchOption.AllDirectories))
            {
                _diskService.AddSingleFile(license_file, _systemDir + "\\internal\\license\\" + Path.GetFileName(license_file));
                try
                {
                    var license_data = LicenseManager.LicenseReader.ReadLicense(license_file);
                    if (license_data.LicenseFileType == LicenseManager.LicenseInformation.LicenseType.ControllerLicense)
                    {
                        ctrl_id = license_data.SerialNumber;
                    }
                }
                catch (Exception)
                {
                }
            }
            return ctrl_id;
        }

        /// <summary>
        /// Queues one product and returns false at the first add the disk service rejects; files
        /// queued before that stay queued. Packages go in for the current platform or Common. Every
        /// product but BootServer also gets product_db.xml, package_db.xml and its read-only
        /// manifest. RobotWare and BootServer also set _robotWareVersion and _rwDir, write
        /// bootserver_db.xml and add the matching bootserver package.
        /// </summary>
        private bool AddProductFiles(RmfFileAndReader rmfFile)
        {
            var folder_path = Path.GetDirectoryName(rmfFile.fileName);
            var rmf_file = Path.GetFileName(rmfFile.fileName);
            OptionManager.ProductInformation pInfo = rmfFile.reader.ProductInfo;
            string name_version = pInfo.Name + "_" + pInfo.Version;
            // With system SYS1 and RobotWare 6.05, prod_dir is \SYS1\PRODUCTS\RobotWare_6.05 and
            // ctrl_prod_dir is SYS1/PRODUCTS/RobotWare_6.05, which the xml gives as
            // /hd0a/SYS1/PRODUCTS/RobotWare_6.05.
            string prod_dir = _productDir + "\\" + name_version;
            string ctrl_prod_dir = _ctrlProductDir + "/" + name_version;
            foreach (var mediaInfo in rmfFile.reader.MediaInfo.MediaContextInfo)
            {
                // The cast maps by numeric value, so PlatformType's member order must match
                // Platform's.
                if (mediaInfo.PlatformTypes.Contains((Platform)_platform)
                    || mediaInfo.PlatformTypes.Contains(Platform.Common))
                {
                    if (!_diskService.AddRpk(Path.Combine(folder_path, mediaInfo.RobotPackageName),
                                   pInfo.Name + "_" + pInfo.Version))
                    {
                        return false;
                    }
                }
            }
            if (pInfo.Name != "BootServer")
            {
                _diskService.AddSingleStringFile(_internalDir + "\\ctrl\\" + name_version + "\\product_db.xml",
                    "<?xml version='1.0' encoding='UTF-8'?>\n" +
                    "<product_database>\n" +
                    "\t<product name=\"" + pInfo.Name + "\" version=\"" + pInfo.Version + "\">\n" +
                    "\t\t<installed_datetime>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</installed_datetime>\n" +
                    "\t\t<installed_path>/hd0a/" + ctrl_prod_dir + "</installed_path>\n" +
                    "\t\t<manifest_location>/hd0a/" + ctrl_prod_dir + "</manifest_location>\n" +
                    "\t\t<manifest_file>" + rmf_file + "</manifest_file>\n" +
                    "\t</product>\n" +
                    "</product_database>\n");
                _diskService.AddSingleStringFile(_internalDir + "\\ctrl\\" + name_version + "\\package_db.xml",
                    "<?xml version='1.0' encoding='UTF-8'?>" +
                    "<package_database></package_database>");
                if (!_diskService.AddROFile(rmfFile.fileName, prod_dir + "\\" + rmf_file))
                {
                    return false;
                }
            }

            if (pInfo.Name == "RobotWare" || pInfo.Name == "BootServer")
            {
                _robotWareVersion = new Version(pInfo.Version);
                _rwDir = _ctrlProductDir + "/" + pInfo.Name + "_" + pInfo.Version;
                // Written under internal\ctrl at the disk root, not under the system folder, with
                // a fixed installed path.
                _diskService.AddSingleStringFile("\\internal\\ctrl\\bootserver_db.xml",
                        "<?xml version='1.0' encoding='UTF-8'?>\n" +
                        "<bootserver_database>\n" +
                        "\t<active_bootserver>\n" +
                        "\t\t<bootserver_name>BootServer</bootserver_name>\n" +
                        "\t\t<bootserver_version>" + pInfo.Version + "</bootserver_version>\n" +
                        "\t\t<installed_datetime>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</installed_datetime>\n" +
                        "\t\t<installed_path>/hd0a/INTERNAL/BootServer</installed_path>\n" +
                        "\t</active_bootserver>\n" +
                        "</bootserver_database>\n"
                );
                // The bootserver package is looked up beside this manifest by version. For
                // RobotWare 6.05 the file is dravevio.robotics.robotware.bootserver_6.05.rpk, and
                // if AddRpk rejects it the product fails.
                if (!_diskService.AddRpk(Path.Combine(folder_path, "dravevio.robotics.robotware.bootserver_" + pInfo.Version + ".rpk"),
                                  "Robotware Bootserver_" + pInfo.Version))
                {
                    return false;
                }
            }
            return true;
        }

        public IList<string> MissingProducts
        {
            get { return _missingProducts.AsReadOnly(); }
        }

        /// <summary>
        /// A trailing '*' means any version of the named product. The last two characters are cut,
        /// so "RobotWare_*" becomes "RobotWare". A manifest that cannot be read, or one without
        /// media entries, is skipped; any other error counts as not found.
        /// </summary>
        public static bool DirectoryContainsProduct(string path, string productname_version)
        {
            // Only path itself is searched, not its subfolders as in FindDistributionPackage. An
            // empty argument makes Last throw before the try.
            bool isMinVersion = productname_version.Last() == '*';
            if (isMinVersion)
            {
                productname_version = productname_version.Substring(0, productname_version.Length - 2);
            }
            try
            {
                foreach (var file in Directory.EnumerateFiles(path, "*.rmf"))
                {
                    OptionManager.ProductManifestReader reader;
                    try
                    {
                        reader = OptionManager.ProductManifestReader.ProductManifestFileReader(file);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    // With a trailing '*' any version of that name matches; otherwise Name_Version
                    // must match exactly, e.g. RobotWare_6.05.
                    if (reader.ProductInfo.Name + "_" + reader.ProductInfo.Version == productname_version ||
                        (isMinVersion && productname_version == reader.ProductInfo.Name))
                    {
                        if (reader.MediaInfo.MediaContextInfo.Any() && File.Exists(Path.Combine(Path.GetDirectoryName(file), reader.MediaInfo.MediaContextInfo.First().RobotPackageName)))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Set kill flag
        /// </summary>
        public void StopService()
        {
            // Killing and joining is not done on an STA thread. From there the call runs itself on
            // a new thread and waits for it.
            if (_thr != null)
            {
                if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                {
                    Thread t = new Thread(StopService);
                    t.Start();
                    t.Join();
                }
                else
                {

                    // The disk service is killed before the flag is set, so a blocking disk call can
                    // return first; the worker ends at its next check of the flag.
                    _diskService?.Kill();
                    _kill = true;

                    _thr.Join();
                }
            }
            // Cleared in every case, so a later call without a new run does nothing; _kill stays
            // set until InitiateDiskService resets it.
            _thr = null;
        }
        /// <summary>   
        /// Initiates the object to do the creation of a controller file
        /// This method makes asyncronous call to the dll
        /// To Get the progress use the GetPercentage() method.
        /// </summary>  
        /// <param name="backupPath">the path to where the backup is stored </param>
        /// <param name="productsPaths">the paths to the product folders</param>
        /// <param name="platform">the platform type, VC, RC or RCSimulation</param>
        /// <param name="ImageName">the image file to write, or an empty string</param>
        /// <returns> void</returns>
        public void InitiateDiskService(string backupPath, IEnumerable<string> productsPaths, PlatformType platform, string ImageName)
        {
            // Resetting _kill lets a new run start after an earlier StopService.
            _kill = false;
            _backupPath = backupPath;
            // A new list is built from the sequence, so later changes to the caller's collection
            // do not reach the worker.
            _productsPaths = new List<string>(productsPaths);
            _platform = platform;
            ApartmentState apartmentState = Thread.CurrentThread.GetApartmentState();

            _thr = new Thread(DoDiskService);
            // ImageName is passed as the thread argument and read with ToString in DoDiskService;
            // an empty string skips the image.
            _thr.Start(ImageName);
        }
        /// <summary>
        /// Gives the current percentage of the dll backup/restore operation
        /// </summary>
        /// <returns></returns>
        public int GetPercentage()
        {
            // Before the worker thread has created the disk service there is no progress yet.
            return _diskService?.GetPercentage() ?? 0;
        }

        /// <summary>
        /// Removes double quotes, CR and LF so a value stays inside its quoted argument on one line
        /// of a generated .cmd file; e.g. A"B followed by a newline becomes AB. Null is returned as
        /// null.
        /// </summary>
        private static string CommandArgument(string value)
        {
            return value == null ? null : value.Replace("\"", "").Replace("\r", "").Replace("\n", "");
        }

        /// <summary>
        /// Runs one whole disk build on the worker thread. Each early return and the normal end
        /// call Kill on the disk service.
        /// </summary>
        private void DoDiskService(Object ImageName)
        {
            try
            {
                _diskService
                     = (RobotDisk)Activator.CreateInstance(
                        Type.GetTypeFromCLSID(new Guid("2A2A642B-BA82-4E32-B978-47264861E623")) ?? typeof(RobotDiskStandIn));
                // RemoteDisk is read only here, so it must be set before the worker starts; null
                // or empty skips SetRemoteDisk.
                if (RemoteDisk != null && RemoteDisk.Length > 0)
                {
                    _diskService.SetRemoteDisk(RemoteDisk);
                }
                _diskService.ResetContent();
                _cbIf.SetStatus(StateT.PROCESSING, Status.READING_BACKUP);
                IEnumerable<OptionManager.ProductId> requiredProducts;
                // "Clean Disk" is a special backup path: no backup files are read, the only
                // required product is the newest BootServer, the system name becomes Disk Cleanup,
                // and WriteDisk gets a null name.
                if (_backupPath != "Clean Disk")
                {
                    ProductSettingsReader sReader;
                    try
                    {
                        sReader = ProductSettingsReader.ProductSettingsFileReader(Path.Combine(_backupPath, "backinfo", "controller.rsf"));

                        XmlDocument systemXml = new XmlDocument();
                        systemXml.Load(Path.Combine(_backupPath, "system.xml"));
                        // A missing SystemName node makes InnerText throw, which is reported as
                        // INCORRECT_BACKUP just like an unreadable settings file.
                        _systemName = systemXml.SelectSingleNode("/SystemProperties/SystemName").InnerText;

                        // With system name SYS1: _systemDir is \SYS1, _internalDir is
                        // \SYS1\INTERNAL, _productDir is \SYS1\PRODUCTS and _ctrlProductDir is
                        // SYS1/PRODUCTS.
                        _systemDir = "\\" + _systemName;
                        _ctrlSystemDir = _systemName;
                        _internalDir = _systemDir + "\\INTERNAL";
                        _productDir = _systemDir + "\\PRODUCTS";
                        _ctrlProductDir = _ctrlSystemDir + "/PRODUCTS";
                    }
                    catch (Exception)
                    {
                        _cbIf.SetStatus(StateT.IDLE, Status.INCORRECT_BACKUP);
                        _diskService.Kill();
                        return;
                    }
                    requiredProducts = sReader.SettingsProducts;
                }
                else
                {
                    List<OptionManager.ProductId> prodIds = new List<OptionManager.ProductId>(1);
                    prodIds.Add(new OptionManager.ProductId("BootServer", "*", "dravevio.robotics.robotware.bootserver"));
                    requiredProducts = prodIds;
                }
                if (_kill)
                {
                    _diskService.Kill();
                    return;
                }
                _missingProducts.Clear();
                _cbIf.SetStatus(StateT.PROCESSING, Status.FINDING_PRODUCTS, _systemName);
                foreach (OptionManager.ProductId p in requiredProducts)
                {
                    RmfFileAndReader prod = null;
                    Version minVersion;
                    // A "*" request starts from 0.0, so a match is accepted if its version is
                    // above 0.0.
                    if (p.Version != "*")
                    {
                        minVersion = new Version(p.Version);
                    }
                    else
                    {
                        minVersion = new Version(0, 0);
                    }
                    // Folders are searched in order. A fixed version stops at the first folder
                    // that has it, while "*" visits all of them and passes the raised minVersion
                    // on. E.g. folders holding 6.05, 6.06 and 6.04 give 6.05, then 6.06, then no
                    // match, so 6.06 is used. Each "*" call clears the manifest cache, so every
                    // folder is parsed afresh.
                    foreach (var dir in _productsPaths)
                    {
                        RmfFileAndReader found = null;
                        if (_kill)
                        {
                            break;
                        }
                        Version foundVersion;
                        found = FindDistributionPackage(dir, p.Id, p.Version, minVersion, out foundVersion);
                        if (found != null)
                        {
                            prod = found;
                        }
                        if (prod != null)
                        {
                            if (p.Version != "*")
                            {
                                // done searching if a non * version is sought
                                break;
                            }
                            // if looking for *, take product in directory list that is the newest
                            minVersion = foundVersion ?? minVersion;
                        }
                    }
                    if (prod == null)
                    {
                        _missingProducts.Add(p.Name + "_" + p.Version);
                    }
                    else if (!AddProductFiles(prod))
                    {
                        var base_id_version = p.Id + "_" + p.Version;
                        _missingProducts.Add(p.Name + "_" + p.Version);
                        if (_prodRmfCache.ContainsKey(base_id_version))
                        {
                            _prodRmfCache.Remove(base_id_version);
                        }
                        if (_prodRmfCacheScanned.Contains(prod.fileName))
                        {
                            _prodRmfCacheScanned.Remove(prod.fileName);
                        }
                    }
                    if (_kill)
                    {
                        break;
                    }
                }

                // Any missing product stops the run before the user is asked for a disk; callers
                // read the list from MissingProducts.
                if (_missingProducts.Count > 0)
                {
                    _cbIf.SetStatus(StateT.IDLE, Status.PRODUCT_NOT_FOUND);
                    _diskService.Kill();
                    return;
                }
                MakeSureDiskIsCorrect();

                if (_backupPath != "Clean Disk")
                {
                    // A fakeBackup file in the backup root skips copying the backup and the
                    // restore command, but system files and startup.cmd are still written.
                    if (!File.Exists(Path.Combine(_backupPath, "fakeBackup")))
                    {
                        //copy content of backup to disk
                        foreach (var file in Directory.EnumerateFiles(_backupPath, "*", SearchOption.AllDirectories))
                        {
                            // The target keeps the backup folder name: backup C:\b\SYS1_BK and
                            // file C:\b\SYS1_BK\home\a.mod give \BACKUP\SYS1_BK\home\a.mod, the
                            // folder the restore command names.
                            _diskService.AddSingleFile(file, "\\BACKUP\\" + file.Substring(_backupPath.LastIndexOf(Path.DirectorySeparatorChar) + 1));
                        }

                        Version verRW605 = new Version("6.05");
                        Version verRW604 = new Version("6.04");
                        // RobotWare 6.05 and later restore with -all_settings, 6.04 restores with
                        // -included and -ctrl_settings, and lower versions get no restore command.
                        if (_robotWareVersion >= verRW605)
                        {
                            _diskService.AddSingleStringFile(_internalDir + "\\post_startup_action.cmd",
                                "restore_backup -path \"/hd0a/BACKUP/" + CommandArgument(Path.GetFileName(_backupPath)) + "\" -all_settings");
                        }
                        else if (_robotWareVersion >= verRW604)
                        {
                            _diskService.AddSingleStringFile(_internalDir + "\\post_startup_action.cmd",
                                "restore_backup -path \"/hd0a/BACKUP/" + CommandArgument(Path.GetFileName(_backupPath)) + "\" -included \"ALL\" -ctrl_settings \"ALL\"");
                        }
                    }

                    // backup/product settings
                    _diskService.AddSingleFile(Path.Combine(_backupPath, "system.xml"), _systemDir + "\\system.xml");
                    _diskService.AddSingleFile(Path.Combine(_backupPath, "backinfo", "rw6system.xml"), _systemDir + "\\RW6system.xml");
                    _diskService.AddSingleFile(Path.Combine(_backupPath, "backinfo", "key.id"), _internalDir + "\\key.id");
                    _diskService.AddSingleFile(Path.Combine(_backupPath, "backinfo", "program.id"), _internalDir + "\\program.id");
                    _diskService.AddSingleFile(Path.Combine(_backupPath, "backinfo", "controller.rsf"), _internalDir + "\\controller.rsf");
                    _diskService.AddSingleFile(Path.Combine(_backupPath, "backinfo", "template.guid"), _internalDir + "\\template.guid");
                    // Each disk gets a new brace-wrapped GUID as system.guid.
                    _diskService.AddSingleStringFile(_internalDir + "\\system.guid", "{" + Guid.NewGuid().ToString() + "}");

                    // find controller id from licenses. Just add the licenses here
                    string ctrl_id = FindControllerId();
                    // Without a controller license, this fixed text is used as both the controller
                    // id and the controller name.
                    if (ctrl_id == null)
                    {
                        ctrl_id = "Serial number not set";
                    }

                    // start ups file for RW6
                    string startupFile = "invoke2 -entry BootsupAddSystem -format char*,char* -str1 \"" + CommandArgument(_systemName) + "\" -str2 \"" + CommandArgument(_rwDir) + "\"";
                    startupFile += "\ninvoke2 -entry BootsupSelectSystem -format char* -str1 \"" + CommandArgument(_systemName) + "\"";
                    startupFile += "\ninvoke2 -entry BootsupSetControllerId -format char* -str1 \"" + CommandArgument(ctrl_id) + "\"";
                    startupFile += "\ninvoke2 -entry BootsupSetControllerName -format char* -str1 \"" + CommandArgument(ctrl_id) + "\"";
                    if (_platform == PlatformType.RCSimulation)
                    {
                        startupFile += "\ninvoke2 -entry os_set_system_env -format char*,char* -str1 \"CONTROLLER_TYPE\" -str2 \"0\"";
                    }
                    else
                    {
                        startupFile += "\ninvoke2 -entry os_set_system_env -format char*,char* -str1 \"CONTROLLER_TYPE\" -str2 \"1\"";
                    }
                    _diskService.AddSingleStringFile("\\INBOX\\startup.cmd", startupFile);
                }
                else
                {
                    _systemName = "Disk Cleanup";
                }

                // try to write new backup, only if selected
                if (ImageName.ToString() != "")
                {
                    _cbIf.SetStatus(StateT.PROCESSING, Status.CREATE_IMAGE);
                    if (!_diskService.Backup(ImageName.ToString()))
                    {
                        _cbIf.SetStatus(StateT.IDLE, Status.CANNOT_CREATE_IMAGE);
                        _diskService.Kill();
                        return;
                    }
                }

                // try to write new controller version
                bool failedAttempt = true;
                // Up to three attempts; only RetVal.WRITE_ERROR tries again. ISOK reports DONE,
                // and any other code reports WRITE_ERROR once; both end the loop. A kill also ends
                // it, with no further status.
                for (int i = 0; failedAttempt && i < 3; i++)
                {
                    failedAttempt = false;
                    _cbIf.SetStatus(StateT.PROCESSING, Status.WRITING_DISK, _systemName);
                    if (_kill)
                    {
                        continue;
                    }
                    RetVal err =
                        _diskService.WriteDisk("rc",
                                              _systemName == "Disk Cleanup"
                                                  ? null
                                                  : _systemName);

                    // After a write that did not return WRITE_ERROR, the result is reported only
                    // once the disk has been removed; a WRITE_ERROR retries at once without
                    // waiting.
                    while (err != RetVal.WRITE_ERROR && _diskService.DiskPresent() && !_kill)
                    {
                        _cbIf.SetStatus(StateT.WAITING, Status.REMOVE_DISK);
                        Thread.Sleep(200);
                    }
                    if (_kill)
                    {
                        continue;
                    }
                    switch (err)
                    {
                        case RetVal.ISOK:
                            _cbIf.SetStatus(StateT.IDLE, Status.DONE, _systemName);
                            break;
                        case RetVal.WRITE_ERROR:
                            failedAttempt = true;
                            break;
                        default:
                            _cbIf.SetStatus(StateT.IDLE, Status.WRITE_ERROR);
                            break;
                    }
                }
                // too many attempts, too bad...
                if (failedAttempt)
                {
                    // Only three WRITE_ERROR results in a row get here.
                    _cbIf.SetStatus(StateT.IDLE, Status.WRITE_ERROR);
                }
                _diskService.Kill();
                return;
            }
            catch (Exception e)
            {
                // Exceptions raised after StopService killed the disk service are swallowed. Any
                // other exception is reported as a failed write.
                if (!_kill)
                {
                    _cbIf.SetStatus(StateT.IDLE, Status.WRITE_ERROR, e.Message);
                    _diskService?.Kill();
                }
            }
        }

        /// <summary>
        /// Passed to SetRemoteDisk when the worker starts, if non-empty.
        /// </summary>
        public string RemoteDisk { get; set; }
    }
}
