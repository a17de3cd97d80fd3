/*
 * Wraps one virtual controller system kept in a folder on disk. Creating, renaming, product
 * queries and applying settings are handed to a HostDataProvider, while validation, license files
 * and XML pointer files are handled here with direct file I/O. A modify call checks the folder
 * layout, works out which products to uninstall and install through a ProductInstallationManager,
 * copies in or deletes license files, then writes fresh settings files to a temp folder and passes
 * that folder to the provider. The modify methods write progress into shared fields
 * (currentProgress, oneProductMaximumLimit, productId, productVersionName, progressInfo), and
 * GetSystemProgress reads them to build a percentage. A constructor must run first because it sets
 * id, whose Uri is the root of every path used here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Net.NetworkInformation;
using System.Xml.Schema;
using System.Linq;
using Microsoft.Scripting.Hosting;
using IronPython.Hosting;
using System.Security.Principal;
using System.ComponentModel;
using System.Globalization;
using OptionManager;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    ///  Built-in Controller is also a VC only but it costumized for built in PC
    /// </summary>
    internal class VCController : IController, IController2
    {
        /// <summary>
        /// Product folder handed to the constructors; they create it if missing, and UpdateSettings
        /// passes it to CreateProgramId when program.id is built.
        /// </summary>
        private string prodPath;
        /// <summary>
        /// Identity of the single system this controller holds: Name is the controller name,
        /// CtrlType is VC, and Uri is the system folder that every file and folder check in this
        /// class is built on.
        /// </summary>
        private ControllerId id;
        /// <summary>
        /// Provider for controller-side work: creating the instance, renaming, reading system info,
        /// listing installed and activated products, and applying a prepared settings folder.
        /// </summary>
        private HostDataProvider vcontroller;
        private string settingsPath;
        private string sysXmlPath;
        /// <summary>
        /// Share of the progress bar given to product installs, split evenly between them, e.g.
        /// three products get 80 / 3 = 26 points each, so the install phase ends at 78.
        /// </summary>
        private const int allProductsMaximumLimit = 80;
        /// <summary>
        /// Created fresh by each modify call from GetProductsPath, and polled by GetSystemProgress;
        /// it stays null until the first modify reaches the install step.
        /// </summary>
        private ProductInstallationManager prodmanager;
        /// <summary>
        /// One shared instance that the modify methods change in place and GetSystemProgress
        /// returns, so callers see later updates through the same object.
        /// </summary>
        internal ProgressInformation progressInfo { get; set; }
        /// <summary>
        /// Percent covered by product installs that have finished; set to 85 after the install
        /// phase, which is past allProductsMaximumLimit and so stops GetSystemProgress from
        /// recomputing the percentage.
        /// </summary>
        private int currentProgress;
        /// <summary>
        /// Per-product share of the 80 install points; it is non-zero only while the install loop
        /// runs and is reset to 0 after it and on failure.
        /// </summary>
        private int oneProductMaximumLimit;
        /// <summary>
        /// Product being installed right now, read by GetSystemProgress to name the task; it stays
        /// null until the first install starts.
        /// </summary>
        private ProductId productId;
        /// <summary>
        /// Set to true by CreateProductXML or CreateDatabaseXML when the given location's drive
        /// letter matches a network drive; nothing in this class sets it back to false.
        /// </summary>
        private bool vcOnNw;
        /// <summary>
        /// internalDir and INTERNAL hold the same folder name and are both used to reach the
        /// system's internal folder.
        /// </summary>
        private string internalDir = "internal";
        private string sysXMLfile = "system.xml";
        private string INTERNAL = "internal";
        private string CtrlData = "CtrlData";
        private string LICENSE = "license";
        private string CTRL = "ctrl";
        /// <summary>
        /// Version name of the product being installed, shown in the progress module name next to
        /// productId.Name.
        /// </summary>
        private string productVersionName = String.Empty;
        /// <summary>
        /// Tells whether a pointer XML was written for a location on a network drive.
        /// </summary>
        public bool VcOnNw { get { return vcOnNw; } }
        /// <summary>
        /// Setting this only stores the path; only the constructors create the folder.
        /// </summary>
        public string ProductPath
        {
            get
            {
                return prodPath;
            }
            set
            {
                prodPath = value;
            }
        }
        public string SysXmlPath
        {
            get
            {
                return sysXmlPath;
            }
            set
            {
                sysXmlPath = value;
            }
        }

        public string SettingsPath
        {
            get
            {
                return settingsPath;
            }
            set
            {
                settingsPath = value;
            }
        }
        /// <summary>
        /// Replacing the id also moves Uri, so every later path lookup points at the new system
        /// folder.
        /// </summary>
        public ControllerId ControllerId
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Returns the provider's success flag for creating the controller; it relies on the
        /// constructor having already called CreateInstance.
        /// </summary>
        internal bool CreateVC(String controllerName, String Description)
        {
            return vcontroller.CreateVCController(controllerName, Description);
        }


        /// <summary>
        /// Builds the id and a fresh progress state, then creates the provider instance; any
        /// failure in that step ends construction with SystemCreationFailedException.
        /// </summary>
        public VCController(string controllerName, string controllerLocation, string productPath)
        {
            ProductPath = productPath;
            // The product folder is created before CreateInstance, which receives it as two of its
            // arguments.
            if (!System.IO.Directory.Exists(productPath))
            {
                System.IO.Directory.CreateDirectory(productPath);
            }
            // Uri example: location "C:\Systems" and name "Sys1" give "C:\Systems\Sys1", the
            // folder that holds system.xml, HOME, SYSPAR and internal.
            id = new ControllerId();
            id.Name = controllerName;
            id.CtrlType = ControllerType.VC;
            id.Uri = Path.Combine(controllerLocation, controllerName);
            // The provider is created here and never replaced, so every later call goes to this
            // same instance.
            vcontroller = new HostDataProvider();
            progressInfo = new ProgressInformation();
            progressInfo.Percent = 0;
            progressInfo.TaskName = "No Task";
            progressInfo.ModuleName = controllerName;
            progressInfo.ProgressStatus = ProgressStatus.NoStatus;
            try
            {
                // productPath is passed for both path parameters of CreateInstance.
                vcontroller.CreateInstance(controllerLocation, productPath, productPath);
            }
            catch (Exception ex)
            {
                // The whole exception chain is flattened into the message by
                // CollectInnerExceptionMessage, so the inner details survive the wrap.
                throw new SystemCreationFailedException(CollectInnerExceptionMessage(ex));
            }

        }
        /// <summary>
        /// Same setup as the three-argument constructor, and it also stores the system.xml and
        /// settings paths in their properties.
        /// </summary>
        public VCController(string controllerName, string controllerLocation, string productPath, string sysxmlpath, string settingspath)
        {
            ProductPath = productPath;
            // Storing these paths does not change id.Uri, which other methods still use to find
            // system.xml and controller.rsf.
            SysXmlPath = sysxmlpath;
            SettingsPath = settingspath;
            if (!System.IO.Directory.Exists(productPath))
            {
                System.IO.Directory.CreateDirectory(productPath);
            }
            id = new ControllerId();
            id.Name = controllerName;
            id.CtrlType = ControllerType.VC;
            id.Uri = Path.Combine(controllerLocation, controllerName);
            vcontroller = new HostDataProvider();
            progressInfo = new ProgressInformation();
            progressInfo.Percent = 0;
            progressInfo.TaskName = "No Task";
            progressInfo.ModuleName = controllerName;
            progressInfo.ProgressStatus = ProgressStatus.NoStatus;
            try
            {
                vcontroller.CreateInstance(controllerLocation, productPath, productPath);
            }
            catch (Exception ex)
            {
                throw new SystemCreationFailedException(CollectInnerExceptionMessage(ex));
            }
        }


        /// <summary>
        /// Activation is not offered for this controller type; both variants always throw
        /// NotSupportedException.
        /// </summary>
        [Obsolete]
        public RestartMode ActivateSystem(string name)
        {
            throw new NotSupportedException();
        }

        public RestartMode ActivateSystem2(string name)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Checks the new name, asks the provider to rename, and returns IStart on success.
        /// </summary>
        public RestartMode RenameSystem(string newName, string oldName)
        {
            try
            {
                // The name rule is checked before the provider is called, so an invalid name
                // leaves the disk untouched.
                if (!RobInstallManagerUtility.IsValidSystemName(newName))
                    throw new InvalidSystemNameException("New system name is not as per the naming standards.");
                // A false result from the provider means the rename may have half-run, so the
                // message tells the user to rebuild from a backup.
                if (!vcontroller.RenameSystem(newName, oldName))
                    throw new SystemRenameProcessFailed("Rename system failed, system might be in an inconsistant state,  \nCreate a new system from backup to restore the old system.");
            }
            catch (InvalidSystemNameException)
            {
                // These three exception types are rethrown unchanged so callers can tell a bad
                // name and a failed rename apart from other errors.
                throw;
            }
            catch (InvalidOperationException)
            {
                throw;
            }
            catch (SystemRenameProcessFailed)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped as SystemRenameFailedException carrying the full
                // inner-exception text.
                throw new SystemRenameFailedException(CollectInnerExceptionMessage(ex));
            }
            // A successful rename always asks for an IStart restart.
            return RestartMode.IStart;
        }

        /// <summary>
        /// Not offered for this controller type.
        /// </summary>
        public void CleanUpResources()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A virtual controller holds exactly one system, and its name is the controller name.
        /// </summary>
        public String GetActiveSystem()
        {
            return id.Name;
        }

        /// <summary>
        /// Always a one-element list holding id.Name; ModifySystem uses it to check that the
        /// requested system is this one.
        /// </summary>
        public IEnumerable<String> GetSystemNames()
        {
            return new  List<string> { id.Name };
        }

        /// <summary>
        /// Older system query: it combines provider info, the old Settings, the installed licenses
        /// and the used products, each tagged with its place in the settings order.
        /// </summary>
        [System.Obsolete("GetSystemInformation is deprecated. please use GetSystemInformation2 instead.")]
        public ControllerSystem GetSystemInformation(String SystemName)
        {
            // GetControllerInfo is called here with only the name, unlike ValidateSystem and
            // GetSystemInformation2, which also pass the system.xml and controller.rsf paths.
            ControllerSystem system = new ControllerSystem(vcontroller.GetControllerInfo(SystemName));
            system.SelectedSettings = GetSettings();

            // GetLicense throws SystemCorruptedException when no .rlf file exists, so this method
            // fails on a system without licenses.
            foreach (LicenseInformation license in GetLicense())
                system.AddLicense(license);

            // The list keeps the settings product order, so an index in it is the installation
            // sequence.
            List<string> selectedproducts = new List<string>();

            foreach (ProductInformation settingProduct in system.SelectedSettings.Products)
                selectedproducts.Add(settingProduct.Id);

            // Only products that are both activated and installed are reported; see
            // GetUsedProducts.
            foreach (ProductInformation pi in GetUsedProducts())
            {
                // Example: settings order [A, B, C] gives B the sequence 1, and a used product
                // that is not in the settings gets null.
                if (selectedproducts.Contains(pi.Id))
                    pi.InstallationSequence = selectedproducts.FindIndex(id => id == pi.Id);
                else
                    pi.InstallationSequence = null;

                system.AddProduct(pi);
            }
            return system;
        }

        /// <summary>
        /// Collects every problem found instead of stopping at the first, and returns a single Okay
        /// entry only when the list is still empty.
        /// </summary>
        public IEnumerable<SystemStatus> ValidateControllerSystem(string sysName)
        {
            List<SystemStatus> systemStatusCollection = new List<SystemStatus>();


            // Top-level items are checked before the internal folder, so a system can report
            // several missing items at once.
            if (!File.Exists(Path.Combine(id.Uri, sysXMLfile)))
            {
                systemStatusCollection.Add(new SystemStatus(Status.SystemXmlMissingOrCorrupted, Path.Combine(id.Uri, sysXMLfile)));
            }
            if (!Directory.Exists(Path.Combine(id.Uri, "HOME")))
            {
                systemStatusCollection.Add(new SystemStatus(Status.HomeFolderMissingOrCorrupted, Path.Combine(id.Uri, "HOME")));
            }
            if (!Directory.Exists(Path.Combine(id.Uri, "SYSPAR")))
            {
                systemStatusCollection.Add(new SystemStatus(Status.SysparFolderMissingOrCorrupted, Path.Combine(id.Uri, "SYSPAR")));
            }

            // Every check after this one looks inside the internal folder.
            string internalPath = Path.Combine(id.Uri, internalDir);
            if (!Directory.Exists(internalPath))
            {
                systemStatusCollection.Add(new SystemStatus(Status.InternalFolderMissingOrCorrupted, internalPath));
                // Without the internal folder the inner checks make no sense, so the list returns
                // early with at most four entries.
                return systemStatusCollection;
            }
            if (!File.Exists(Path.Combine(internalPath, "program.id")))
            {
                systemStatusCollection.Add(new SystemStatus(Status.ProgramIdMissingOrCorrupted, Path.Combine(internalPath, "program.id")));
            }
            if (!File.Exists(Path.Combine(internalPath, "key.id")))
            {
                systemStatusCollection.Add(new SystemStatus(Status.KeyIdMissingOrCorrupted, Path.Combine(internalPath, "key.id")));
            }
            if (!File.Exists(Path.Combine(internalPath, "controller.rsf")))
            {
                systemStatusCollection.Add(new SystemStatus(Status.SettingsFileMissingOrCorrupted, Path.Combine(internalPath, "controller.rsf")));
            }
            if (!Directory.Exists(Path.Combine(internalPath, CTRL)))
            {
                systemStatusCollection.Add(new SystemStatus(Status.Internal_Ctrl_FolderMissingOrCorrupted, Path.Combine(internalPath, CTRL)));
            }
            // The license folder is looked up first under internal/CtrlData/license and then under
            // internal/license; InstallLicense, UnInstallLicense and GetLicenses use the same
            // order.
            string licensePath = Path.Combine(internalPath, CtrlData, LICENSE);
            if(!Directory.Exists(licensePath))
            {
                licensePath = Path.Combine(internalPath, LICENSE);
            }
            // Only the fallback path is reported here, because licensePath was switched to it once
            // the first location was found missing.
            if (!Directory.Exists(licensePath))
            {
                systemStatusCollection.Add(new SystemStatus(Status.Internal_license_FolderMissingOrCorrupted, licensePath));
            }
            else
            {
                //here if license folder is empty means, licenses are missing
                DirectoryInfo licenseDirectory = new DirectoryInfo(licensePath);
                // A license folder with no *.rlf file is reported with the same status as a
                // missing folder.
                if (licenseDirectory.GetFiles("*.rlf").Count() == 0)
                {
                    systemStatusCollection.Add(new SystemStatus(Status.Internal_license_FolderMissingOrCorrupted, licensePath));
                }
            }
            if (!Directory.Exists(Path.Combine(internalPath, "OPTIONS")))
            {
                systemStatusCollection.Add(new SystemStatus(Status.Internal_OPTIONS_FolderMissingOrCorrupted, Path.Combine(internalPath, "OPTIONS")));
            }
            if (!Directory.Exists(Path.Combine(internalPath, "RAPID")))
            {
                systemStatusCollection.Add(new SystemStatus(Status.Internal_RAPID_FolderMissingOrCorrupted, Path.Combine(internalPath, "RAPID")));
            }
            if (!Directory.Exists(Path.Combine(internalPath, "REPORTS")))
            {
                systemStatusCollection.Add(new SystemStatus(Status.Internal_REPORTS_FolderMissingOrCorrupted, Path.Combine(internalPath, "REPORTS")));
            }
            // Okay is added with an empty path only when no other status was found.
            if(systemStatusCollection.Count == 0)
            {
                systemStatusCollection.Add(new SystemStatus(Status.Okay, ""));
            }
            return systemStatusCollection;
        }



        /// <summary>
        /// Throwing version of the layout check: items are tested in a fixed order and the first
        /// missing one raises SystemCorruptedException; on success it returns the provider's
        /// SystemInfo.
        /// </summary>
        private SystemInfo ValidateSystem(string sysName)
        {
            // Each missing item raises its own message, so the caller learns of only one problem
            // per call.
            if (!File.Exists(Path.Combine(id.Uri, sysXMLfile)))
                throw new SystemCorruptedException("system.xml file is missing");
            if (!Directory.Exists(Path.Combine(id.Uri, "HOME")))
                throw new SystemCorruptedException("HOME folder is missing");
            if (!Directory.Exists(Path.Combine(id.Uri, "SYSPAR")))
                throw new SystemCorruptedException("SYSPAR folder is missing");

            string internalPath = Path.Combine(id.Uri, internalDir);
            if (!Directory.Exists(internalPath))
                throw new SystemCorruptedException("INTERNAL folder is missing");
            if (!Directory.Exists(Path.Combine(internalPath, CTRL)))
                throw new SystemCorruptedException("ctrl folder is missing");
            // Either license location is enough here, and unlike ValidateControllerSystem no .rlf
            // file has to be present.
            if (!(Directory.Exists(Path.Combine(Path.Combine(internalPath, CtrlData), LICENSE)) || Directory.Exists(Path.Combine(internalPath, LICENSE))))
                throw new SystemCorruptedException("license folder is missing");
            if (!(Directory.Exists(Path.Combine(internalPath, "OPTIONS"))))
                throw new SystemCorruptedException("OPTIONS folder is missing");
            if (!Directory.Exists(Path.Combine(internalPath, "RAPID")))
                throw new SystemCorruptedException("RAPID folder is missing");
            if (!Directory.Exists(Path.Combine(internalPath, "REPORTS")))
                throw new SystemCorruptedException("REPORTS folder is missing");
            if (!File.Exists(Path.Combine(internalPath, "key.id")))
                throw new SystemCorruptedException("key.id file is missing");
            if (!File.Exists(Path.Combine(internalPath, "program.id")))
                throw new SystemCorruptedException("program.id file is missing");

            // GetSettingsFile runs before the provider call and throws if internal/controller.rsf
            // is missing, so that file is checked here too.
            SystemInfo info = vcontroller.GetControllerInfo(sysName, Path.Combine(id.Uri, sysXMLfile), GetSettingsFile());
            // A null result or a name that differs from the one asked for is treated as a
            // corrupted system, not as a missing one.
            if (info == null || info.Name != sysName)
                throw new SystemCorruptedException("System not exist");

            return info;
        }

        /// <summary>
        /// Creating, deleting and boot-server upgrade are not offered for this controller type.
        /// </summary>
        [Obsolete]
        public RestartMode CreateSystem(ControllerSystem cSys)
        {
            throw new NotSupportedException("This API is not applicable for VC");
        }

        [Obsolete]
        public RestartMode ModifySystemAfterBSUpgrade(ControllerSystem cSys)
        {
            throw new NotSupportedException("This API is not applicable for VC");
        }

        [Obsolete]
        public void DeleteSystem(ControllerSystem cSys)
        {
            throw new NotSupportedException("This API is not applicable for VC");
        }

        /// <summary>
        /// Older modify path: validate input and the folder, swap products, sync licenses, then
        /// rewrite settings through UpdateSettings(Settings), writing progress fields that
        /// GetSystemProgress reads along the way.
        /// </summary>
        [Obsolete]
        public RestartMode ModifySystem(ControllerSystem cSys)
        {
            // Steps run in order, and a failure in any step skips all later ones, so products may
            // already be changed when a later license or settings step fails.
            try
            {
                // The settings check comes before the name check, so a null SelectedSettings is
                // reported even when the name is empty.
                if (cSys.SelectedSettings == null)
                    throw new SettingsNotFoundException(cSys.Information.Name + " does not have any settings");

                if (String.IsNullOrEmpty(cSys.Information.Name))
                    throw new InValidSystemInfoException("system name " + cSys.Information.Name + " is invalid");


                // A null description becomes empty so later code can use it as a string.
                if (String.IsNullOrEmpty(cSys.Information.Description))
                    cSys.Information.Description = "";


                // Only settings built by SettingsManager are accepted; UpdateSettings checks this
                // again.
                if (!cSys.SelectedSettings.isSettingsGeneratedBySettingsManager)
                    throw new SettingsNotFoundException(cSys.Information.Name + " does not have any settings which is GeneratedBySettingsManager");

                // GetSystemNames holds only id.Name, so the requested name must match the
                // controller name exactly, with case counted.
                if (!GetSystemNames().Contains(cSys.Information.Name))
                    throw new SystemNotFoundException(cSys.Information.Name + " does not exist");
                // Called only for the exception it throws on a broken layout; the returned info is
                // not kept.
                ValidateSystem(cSys.Information.Name);

                //Bug-318176: RobotInstallManagerAPI should ensure that non-DRAVEVIO RW Addin Products can be activated. 
                string errorMessage;
                // A failed add-in check leaves the method through its own catch below, which
                // rethrows it without touching progress.
                if (!RobInstallManagerUtility.IsNonDravevioAddinInstallable(cSys, out errorMessage))
                {
                    throw new NonABBRWAddinPreparedOptionNotSelectedOrLicensedException(errorMessage);
                }

                //
                // Get the list of new products need to be installed
                //
                IEnumerable<ProductInformation> selectedProducts = cSys.GetProducts();
                // Product selection: a product that is not installed is queued unless it is the
                // boot server, and an installed product marked IsReplaced is queued for both
                // uninstall and install; other installed products are left as they are.
                IEnumerable<ProductInformation> installedProducts = GetInstalledProducts();
                List<ProductInformation> prodToBeInstalled = new List<ProductInformation>();
                List<ProductInformation> prodsToBeUnInstalled = new List<ProductInformation>();
                int prodcount = 0;
                foreach (var prod in selectedProducts)
                {
                    // Contains uses the equality defined by ProductInformation to decide whether a
                    // selected product is already installed.
                    bool isInstalled = installedProducts.Contains(prod);
                    if (!isInstalled)
                    {
                        // The boot server is matched by name without regard to case and is never
                        // installed here.
                        if (prod.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver")
                            continue;
                        // Payload folders are checked while the lists are built and before any
                        // uninstall, so a bad path for a new product changes nothing; replaced
                        // products are not checked this way.
                        if (!Directory.Exists(prod.ProductPayloadPath))
                            throw new ProductNotFoundException("System " + cSys.Information.Name + " product " + prod.ProductIdentity.Name + " payload path is invalid");
                        prodToBeInstalled.Add(prod);
                        prodcount++;
                        continue;
                    }
                    // A replaced product lands in both lists but is counted once, because
                    // prodcount counts only install slots.
                    if (prod.IsReplaced)
                    {
                        prodsToBeUnInstalled.Add(prod);
                        prodToBeInstalled.Add(prod);
                        prodcount++;
                    }

                }

                // The manager is built on the media path from GetProductsPath; GetSystemProgress
                // polls this same instance.
                prodmanager = new ProductInstallationManager(GetProductsPath());

                // All uninstalls finish before any install begins, so a replaced product is
                // removed before its new copy is installed.
                foreach (var prodToBeUnInstalled in prodsToBeUnInstalled)
                {
                    progressInfo.TaskName = "UnInstalling the " + prodToBeUnInstalled.ProductIdentity.Name + "_" + prodToBeUnInstalled.ProductIdentity.Version;
                    progressInfo.ModuleName = prodToBeUnInstalled.ProductIdentity.Name + " " + prodToBeUnInstalled.VersionName;
                    progressInfo.ProgressStatus = ProgressStatus.UnInstallingProduct;
                    prodmanager.Uninstall(prodToBeUnInstalled.ProductIdentity);
                }
                // With nothing to install, the shares stay untouched and progress jumps straight
                // to the license phase.
                if (prodToBeInstalled.Count() != 0)
                {
                    // prodcount equals the install list size here, so it is never zero; with more
                    // than 80 products the share drops to 0 and GetSystemProgress reports nothing
                    // during installs.
                    oneProductMaximumLimit = allProductsMaximumLimit / prodcount;
                    currentProgress = 0;
                    foreach (ProductInformation pi in prodToBeInstalled)
                    {
                        // The product's id and version name are stored before Install so that a
                        // progress poll during the install can name it.
                        productId = pi.ProductIdentity;
                        productVersionName = pi.VersionName;
                        InstallProductContext installProductContext = prodmanager.GetInstallProductContext(pi);
                        installProductContext.ProductPackagesPath = pi.ProductPayloadPath;
                        prodmanager.Install(installProductContext);
                        // Example with a share of 26: currentProgress goes 0, 26, 52, 78 as three
                        // installs finish.
                        currentProgress = currentProgress + oneProductMaximumLimit;
                    }
                }
                // 85 is past the 80 install limit, so GetSystemProgress stops recomputing and
                // returns the percentages this method now sets.
                currentProgress = 85;
                oneProductMaximumLimit = 0;
                // install licenses
                progressInfo.Percent = 95;
                // License phase: install the requested licenses that are missing, then remove the
                // ones marked for removal.
                progressInfo.TaskName = "Installing required licenses for System " + cSys.Information.Name;
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.InstallingLicense;
                // Every new license file must exist before any copy starts, so a missing path
                // aborts with nothing copied.
                IEnumerable<LicenseInformation> licenseToInstall = cSys.GetLicenses();
                List<LicenseInformation> installedLicense = new List<LicenseInformation>();
                // GetLicense throws when the system has no .rlf file, so a system without licenses
                // cannot be modified this way.
                foreach (LicenseInformation licenseInfo in GetLicense())
                    installedLicense.Add(licenseInfo);
                List<string> licensePathList = new List<string>();
                // Equality of LicenseInformation decides whether a requested license is already
                // present.
                foreach (LicenseInformation licenseInfo in licenseToInstall)
                {
                    if (!installedLicense.Contains(licenseInfo))
                    {
                        if (!File.Exists(licenseInfo.Path))
                            throw new LicenseNotFoundException("System " + cSys.Information.Name + " license " + licenseInfo.SerialNumber + " does not valid path");
                        licensePathList.Add(licenseInfo.Path);
                    }
                }
                // Copy errors that are IOExceptions are ignored per file inside InstallLicense, so
                // one failed copy does not stop the others.
                InstallLicense(licensePathList);
                //
                // uninstall licenses
                //
                List<LicenseInformation> unWantedLicense = new List<LicenseInformation>();
                // A license is removed only if it is marked for removal, not also requested for
                // install, and present in the installed snapshot taken before the copies.
                foreach (LicenseInformation licenseInfo in cSys.removeLicensesList)
                {
                    if (!licenseToInstall.Contains(licenseInfo))
                        unWantedLicense.Add(licenseInfo);
                }
                foreach (var license in unWantedLicense)
                {
                    // UnInstallLicense throws LicenseNotFoundException if no file matches, and the
                    // catch below turns that into a modification failure.
                    if (installedLicense.Contains(license))
                        UnInstallLicense(license);
                }

                // Update settings 
                progressInfo.Percent = 99;
                progressInfo.TaskName = "Updating required settings for System " + cSys.Information.Name;
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.UpdatingSettings;
                // Writes the new system.xml, key.id, controller.rsf and program.id and hands them
                // to the provider; its IStart result is returned to the caller.
                RestartMode restartmode = UpdateSettings(cSys.SelectedSettings, false);
                progressInfo.Percent = 100;
                progressInfo.TaskName = "System " + cSys.Information.Name + " is modified successfully";
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.Completed;
                return restartmode;
            }
            catch (NonABBRWAddinPreparedOptionNotSelectedOrLicensedException)
            {
                // The add-in error keeps its own type and leaves progress as it was.
                throw;
            }
            catch (SystemNotFoundException)
            {
                // A missing system resets progress to No Task and rethrows, so pollers see no
                // failure message.
                currentProgress = 85;
                oneProductMaximumLimit = 0;
                progressInfo.Percent = 0;
                progressInfo.TaskName = "No Task";
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.NoStatus;
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure resets progress, puts the reason into TaskName for pollers,
                // and wraps the error with its full inner-exception text.
                currentProgress = 85;
                oneProductMaximumLimit = 0;
                progressInfo.Percent = 0;
                progressInfo.TaskName = "System " + cSys.Information.Name + " modification failed due to " + (ex.Message);
                progressInfo.ModuleName = cSys.Information.Name; ;
                progressInfo.ProgressStatus = ProgressStatus.NoStatus;
                string error = CollectInnerExceptionMessage(ex);
                throw new SystemModificationFailedException("system " + cSys.Information.Name + " modification failed. " + "\n" + error);
            }
        }

        /// <summary>
        /// Not offered for this controller type.
        /// </summary>
        [Obsolete]
        public RestartMode UpgradeBootServer(ControllerSystem cSys)
        {
            throw new NotSupportedException("This API is not applicable for VC");
        }

        /// <summary>
        /// Polled while a modify call runs; during product installs it builds the percentage from
        /// finished shares plus the current install's reported progress, and at other times it
        /// returns progressInfo as last written.
        /// </summary>
        public ProgressInformation GetSystemProgress(String name)
        {
            // Before any install and after the install phase (currentProgress 85) nothing is
            // recomputed here.
            if (currentProgress < allProductsMaximumLimit)
            {
                // oneProductMaximumLimit is non-zero only inside the install loop, so this also
                // keeps the division below from running with a zero share. It is read once, as
                // ModifySystem zeroes it on its own thread.
                int oneProductShare = oneProductMaximumLimit;
                if ((oneProductShare != 0) && (prodmanager != null))
                {
                    // Asks the manager how far the current install has gone, on each call; a poll
                    // of 100 adds nothing on its own, because the loop adds the whole share to
                    // currentProgress once Install returns.
                    int installPercent = prodmanager.PollOnInstallationProgress();
                    // A poll of 0 shows the shares already done, and at least 1 so the caller
                    // sees that work has started.
                    if (installPercent == 0)
                        progressInfo.Percent = Math.Max(currentProgress, 1);
                    else if (installPercent == 100)
                        progressInfo.Percent = currentProgress;
                    else
                    {
                        // The poll is scaled into this product's share, e.g. share 26 gives 100 /
                        // 26 = 3, so a poll of 50 adds 16 and 26 already done shows 42; with one
                        // product the share is 80, the divisor is 1 and the poll is added as is.
                        int singleProductPercentageProgress = installPercent / (100 / oneProductShare);
                        int totalPercentage = currentProgress + singleProductPercentageProgress;
                        progressInfo.Percent = totalPercentage;
                    }
                    // productId is null only before the first install has started on this
                    // instance.
                    if (productId != null)
                    {
                        progressInfo.TaskName = "Installing required product " + productId.Name + " " + productId.Version + " for System " + name;
                        progressInfo.ModuleName = productId.Name + " " + productVersionName;
                    }
                    else
                    {
                        progressInfo.TaskName = "Installing required product for System " + name;
                        progressInfo.ModuleName = name;
                    }
                    // Status is set on every poll during installs, so pollers see
                    // InstallingProduct until the license phase overwrites it.
                    progressInfo.ProgressStatus = ProgressStatus.InstallingProduct;
                }
            }
            // The same shared instance is returned each time, not a copy.
            return progressInfo;
        }




        /// <summary>
        /// Get the Activated and Installed Products
        /// </summary>
        /// <returns>Return Activated and Installed Products </returns>
        internal IEnumerable<ProductInformation> GetUsedProducts()
        {
            // Matches each activated product id to the first installed product with the same name,
            // case ignored, and an equal version; the result follows the activated order, and
            // activated products with no match are dropped.
            var activatedFinalProducts = new List<ProductInformation>();
            var InstalledFinalProducts = vcontroller.GetInstalledProducts(id.Name);
            //
            // The products to be installed are options in the system and so we want
            // to poll the system to find currently active product in the system. Upon finding the 
            // active product, we need to query IDL to find the component details for that product
            // if the product is really installed then we return to the client
            //
            foreach (ProductId activePid in vcontroller.GetActivatedProducts(id.Name))
            {
                foreach (ProductInformation installPinfo in InstalledFinalProducts)
                {
                    VersionComparer vc = new VersionComparer(
                            activePid.Version,
                            installPinfo.ProductIdentity.Version);
                    // VersionComparer's VersionEquality decides whether the two versions count as
                    // the same.
                    if (activePid.Name.ToLower(CultureInfo.InvariantCulture) == installPinfo.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture)
                            && vc.VersionEquality)
                    {
                        activatedFinalProducts.Add(installPinfo);
                        // Only the first matching installed product is taken for each activated
                        // id.
                        break;
                    }
                }
            }
            return activatedFinalProducts;
        }

        /// <summary>
        /// Get the Installed Products
        /// </summary>
        /// <returns>Return Installed Products</returns>
        internal IEnumerable<ProductInformation> GetInstalledProducts()
        {
            // Full installed list from the provider, whether activated or not; ModifySystem
            // compares the selection against it.
            return vcontroller.GetInstalledProducts(id.Name);
        }

        #region IController Members

        public PlatformType ControllerPlatformType
        {
            get;set;
        }
        #endregion

        #region Internal Methods
        /*May Be deprecated. Only Sample Applications requires*/
        [Obsolete]
        internal RestartMode UpdateSettings(Settings settings, bool IsCreateSystem)
        {
            // Older settings writer: builds the four settings files in a fresh temp folder, asks
            // the provider to apply them, deletes the folder and returns IStart; any failure
            // becomes InternalSystemException.
            try
            {
                // Only SettingsManager-built settings are accepted.
                if (!settings.isSettingsGeneratedBySettingsManager)
                    throw new ProductSettingsException("Given settings is not generated by SettingsManager");
                //
                // create a temp directory for writing the Internal directory contents
                //
                string tempPath = Path.GetTempPath();
                // A random name under the temp folder gives each call its own directory.
                string tempDirectoryName = Path.GetRandomFileName();
                string intTempPath = Path.Combine(tempPath, tempDirectoryName);

                string tempSysPath = Path.Combine(intTempPath, sysXMLfile);
                string tempRSFPath = Path.Combine(intTempPath, "controller.rsf");
                string tempKeyIdPath = Path.Combine(intTempPath, "key.id");
                string tempProgIdPath = Path.Combine(intTempPath, "program.id");

                Directory.CreateDirectory(intTempPath);

                //
                // Create the program.id file if not available or update if already
                // available
                //
                List<ProductId> prodList = new List<ProductId>();

                // Product ids in settings order; they become program.id and are also passed to the
                // provider.
                foreach (var product in settings.GetProductsSequence())
                    prodList.Add(product.ProductIdentity);

                //
                // Update system file
                //
                ICollection<OptionManager.SystemFileProductInfo> list = new List<OptionManager.SystemFileProductInfo>();
                // System file entries: for each desired product in installation sequence, the
                // first installed product with the same name, case ignored, and an equal version
                // gives the install path, while name, version and id come from the desired
                // product.
                List<ProductInformation> installedProducts = vcontroller.GetInstalledProducts(id.Name);
                foreach (ProductInformation desiredpi in RobInstallManagerUtility.GetInstallationSequence(settings.Products))
                {
                    foreach (ProductInformation installedpi in installedProducts)
                    {
                        VersionComparer vc = new VersionComparer(
                            installedpi.ProductIdentity.Version,
                            desiredpi.ProductIdentity.Version);
                        if (installedpi.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == desiredpi.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture)
                            && vc.VersionEquality)
                        {
                            OptionManager.SystemProductInfo sysinfo = new OptionManager.SystemProductInfo();
                            sysinfo.ProductInstallationPath = installedpi.ProductInstallationPath;
                            sysinfo.ProductIdentity = new OptionManager.ProductId(desiredpi.ProductIdentity.Name,
                                desiredpi.ProductIdentity.Version, desiredpi.Id);
                            OptionManager.SystemFileProductInfo sysfileprodinfo = null;
                            // Features are looked up twice; a product with no selected features
                            // gets no system file entry, because the break below leaves the inner
                            // loop.
                            if (RobInstallManagerUtility.GetProductSelectedFeatures(desiredpi.Id, settings.OptionMngrObject).Count > 0)
                            {
                                sysfileprodinfo = new OptionManager.SystemFileProductInfo(sysinfo, RobInstallManagerUtility.GetProductSelectedFeatures(desiredpi.Id, settings.OptionMngrObject));
                            }
                            // The break also happens when an entry is made, so each desired
                            // product yields at most one entry.
                            if (sysfileprodinfo == null) { break; }
                            sysfileprodinfo.LicenseSerialNumber = settings.OptionMngrObject.RobotWareLicenseSerialNumber;
                            sysfileprodinfo.ProductType = desiredpi.ProductIdentity.Name;
                            sysfileprodinfo.RoboticsOptionObject = settings.OptionMngrObject;
                            sysfileprodinfo.SystemFilePath = tempSysPath;
                            sysfileprodinfo.SystemName = id.Name;
                            list.Add(sysfileprodinfo);
                            break;
                        }
                    }
                }
                // Each entry carries tempSysPath, so system.xml is written into the temp folder
                // next to the other files.
                settings.SaveSystemFile(list);
                settings.SaveKeyIdFile(tempKeyIdPath);
                settings.SaveToFile(tempRSFPath);
                // IsCreateSystem is passed through to program.id creation; the modify methods
                // always pass false.
                RobInstallManagerUtility.CreateProgramId(tempProgIdPath, prodList, ProductPath, IsCreateSystem);
                //
                // Update the settings via HostData Provider
                //
                if (!vcontroller.UpdateSettings(prodList, id.Name, intTempPath))
                {
                    // A false result from the provider becomes ProductSettingsException, which the
                    // catch below wraps as InternalSystemException.
                    throw new ProductSettingsException("The settings could not be applied to the system " + id.Name);
                }
                //
                // Delete the temp directory
                //
                Directory.Delete(intTempPath, true);
                // A successful update always asks for an IStart restart.
                return RestartMode.IStart;
            }
            catch (Exception ex)
            {
                // Every failure, including the settings checks above, leaves as
                // InternalSystemException with the full inner-exception text.
                throw new InternalSystemException(CollectInnerExceptionMessage(ex));
            }
        }

        //RobInstallManagerApi 2.00 beta platform
        public RestartMode CreateSystem(ControllerSystem2 cSys)
        {
            // The ControllerSystem2 create, delete and boot-server upgrade calls are not offered
            // for this controller type either.
            throw new NotSupportedException("This API is not applicable for VC");
        }

        //RobInstallManagerApi 2.00 beta platform
        public RestartMode ModifySystemAfterBSUpgrade(ControllerSystem2 cSys)
        {
            throw new NotSupportedException("This API is not applicable for VC");
        }

        //RobInstallManagerApi 2.00 beta
        public void DeleteSystem(ControllerSystem2 cSys)
        {
            throw new NotSupportedException("This API is not applicable for VC");
        }

        //RobInstallManagerApi 2.00 beta platform
        public RestartMode UpgradeBootServer(ControllerSystem2 cSys)
        {
            throw new NotSupportedException("This API is not applicable for VC");
        }
      
        //RobInstallManagerApi 2.00 beta
        public RestartMode ModifySystem(ControllerSystem2 cSys)
        {
            // Current modify path with the same steps and progress updates as the older
            // ModifySystem, but using SelectedSettings2, the second add-in check and
            // UpdateSettings(Settings2).
            try
            {
                if (cSys.SelectedSettings2 == null)
                    throw new SettingsNotFoundException(cSys.Information.Name + " does not have any settings");

                if (String.IsNullOrEmpty(cSys.Information.Name))
                    throw new InValidSystemInfoException("system name " + cSys.Information.Name + " is invalid");


                if (String.IsNullOrEmpty(cSys.Information.Description))
                    cSys.Information.Description = "";


                if (!cSys.SelectedSettings2.isSettingsGeneratedBySettingsManager)
                    throw new SettingsNotFoundException(cSys.Information.Name + " does not have any settings which is GeneratedBySettingsManager");

                if (!GetSystemNames().Contains(cSys.Information.Name))
                    throw new SystemNotFoundException(cSys.Information.Name + " does not exist");
                ValidateSystem(cSys.Information.Name);

                //Bug-318176: RobotInstallManagerAPI should ensure that non-DRAVEVIO RW Addin Products can be activated. 
                string errorMessage;
                // A failed add-in check is rethrown as is by its own catch, without touching
                // progress.
                if (!RobInstallManagerUtility.IsNonDravevioAddinInstallable2(cSys, out errorMessage))
                {
                    throw new NonABBRWAddinPreparedOptionNotSelectedOrLicensedException(errorMessage);
                }

                //
                // Get the list of new products need to be installed
                //
                IEnumerable<ProductInformation> selectedProducts = cSys.GetProducts();
                IEnumerable<ProductInformation> installedProducts = GetInstalledProducts();
                List<ProductInformation> prodToBeInstalled = new List<ProductInformation>();
                List<ProductInformation> prodsToBeUnInstalled = new List<ProductInformation>();
                int prodcount = 0;
                // Same selection rules: new products are queued unless they are the boot server,
                // and installed products marked IsReplaced are queued for both removal and
                // reinstall.
                foreach (var prod in selectedProducts)
                {
                    bool isInstalled = installedProducts.Contains(prod);
                    if (!isInstalled)
                    {
                        if (prod.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver")
                            continue;
                        if (!Directory.Exists(prod.ProductPayloadPath))
                            throw new ProductNotFoundException("System " + cSys.Information.Name + " product " + prod.ProductIdentity.Name + " payload path is invalid");
                        prodToBeInstalled.Add(prod);
                        prodcount++;
                        continue;
                    }
                    if (prod.IsReplaced)
                    {
                        prodsToBeUnInstalled.Add(prod);
                        prodToBeInstalled.Add(prod);
                        prodcount++;
                    }

                }

                // The manager is rebuilt on every call from the product pointer file, so
                // GetSystemProgress always polls the current run.
                prodmanager = new ProductInstallationManager(GetProductsPath());

                foreach (var prodToBeUnInstalled in prodsToBeUnInstalled)
                {
                    progressInfo.TaskName = "UnInstalling the " + prodToBeUnInstalled.ProductIdentity.Name + "_" + prodToBeUnInstalled.ProductIdentity.Version;
                    progressInfo.ProgressStatus = ProgressStatus.UnInstallingProduct;
                    progressInfo.ModuleName = prodToBeUnInstalled.ProductIdentity.Name + " " + prodToBeUnInstalled.VersionName;
                    prodmanager.Uninstall(prodToBeUnInstalled.ProductIdentity);
                }
                if (prodToBeInstalled.Count() != 0)
                {
                    // Example with two products: the share is 80 / 2 = 40, and a poll of 50 later
                    // adds 50 / (100 / 40) = 25 points.
                    oneProductMaximumLimit = allProductsMaximumLimit / prodcount;
                    currentProgress = 0;
                    foreach (ProductInformation pi in prodToBeInstalled)
                    {
                        productId = pi.ProductIdentity;
                        productVersionName = pi.VersionName;
                        InstallProductContext installProductContext = prodmanager.GetInstallProductContext(pi);
                        installProductContext.ProductPackagesPath = pi.ProductPayloadPath;
                        prodmanager.Install(installProductContext);
                        // Advances by one whole share after each finished install, e.g. 0, 40, 80
                        // for two products.
                        currentProgress = currentProgress + oneProductMaximumLimit;
                    }
                }
             
                // Setting 85 and clearing the share ends the polled phase; the percentages below
                // are set here directly.
                currentProgress = 85;
                oneProductMaximumLimit = 0;
                // install licenses
                progressInfo.Percent = 95;
                progressInfo.TaskName = "Installing required licenses for System " + cSys.Information.Name;
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.InstallingLicense;
                IEnumerable<LicenseInformation> licenseToInstall = cSys.GetLicenses();
                List<LicenseInformation> installedLicense = new List<LicenseInformation>();
                foreach (LicenseInformation licenseInfo in GetLicense())
                    installedLicense.Add(licenseInfo);
                List<string> licensePathList = new List<string>();
                foreach (LicenseInformation licenseInfo in licenseToInstall)
                {
                    if (!installedLicense.Contains(licenseInfo))
                    {
                        if (!File.Exists(licenseInfo.Path))
                            throw new LicenseNotFoundException("System " + cSys.Information.Name + " license " + licenseInfo.SerialNumber + " does not valid path");
                        licensePathList.Add(licenseInfo.Path);
                    }
                }
                // Per-file IOExceptions are ignored inside InstallLicense, while the earlier
                // File.Exists check has already rejected missing sources.
                InstallLicense(licensePathList);
                //
                // uninstall licenses
                //
                List<LicenseInformation> unWantedLicense = new List<LicenseInformation>();
                foreach (LicenseInformation licenseInfo in cSys.removeLicensesList)
                {
                    if (!licenseToInstall.Contains(licenseInfo))
                        unWantedLicense.Add(licenseInfo);
                }
                foreach (var license in unWantedLicense)
                {
                    if (installedLicense.Contains(license))
                        UnInstallLicense(license);
                }

                // Update settings 
                progressInfo.Percent = 99;
                progressInfo.TaskName = "Updating required settings for System " + cSys.Information.Name;
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.UpdatingSettings;
                // Writes and applies the settings through the Settings2 overload below.
                RestartMode restartmode = UpdateSettings(cSys.SelectedSettings2, false);
                progressInfo.Percent = 100;
                progressInfo.TaskName = "System " + cSys.Information.Name + " is modified successfully";
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.Completed;
                return restartmode;
            }
            catch (NonABBRWAddinPreparedOptionNotSelectedOrLicensedException)
            {
                // The add-in error keeps its type so callers can report it on its own.
                throw;
            }
            catch (SystemNotFoundException)
            {
                // A missing system clears progress to No Task before rethrowing.
                currentProgress = 85;
                oneProductMaximumLimit = 0;
                progressInfo.Percent = 0;
                progressInfo.TaskName = "No Task";
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.NoStatus;
                throw;
            }
            catch (Exception ex)
            {
                // Other failures record the reason in TaskName and are wrapped with the
                // inner-exception chain.
                currentProgress = 85;
                oneProductMaximumLimit = 0;
                progressInfo.Percent = 0;
                progressInfo.TaskName = "System " + cSys.Information.Name + " modification failed due to " + (ex.Message);
                progressInfo.ModuleName = cSys.Information.Name; ;
                progressInfo.ProgressStatus = ProgressStatus.NoStatus;
                string error = CollectInnerExceptionMessage(ex);
                throw new SystemModificationFailedException("system " + cSys.Information.Name + " modification failed. " + "\n" + error);
            }
        }

        /// <summary>
        /// Settings2 writer with the same temp-folder flow as the older overload, except that
        /// options come from GetProductSelectedOptions and an entry is made for every installed
        /// product that matches.
        /// </summary>
        internal RestartMode UpdateSettings(Settings2 settings, Boolean IsCreateSystem)
        {
            try
            {
                // Only SettingsManager-built settings are accepted.
                if (!settings.isSettingsGeneratedBySettingsManager)
                    throw new ProductSettingsException("Given settings is not generated by SettingsManager");
                //
                // create a temp directory for writing the Internal directory contents
                //
                string tempPath = Path.GetTempPath();
                string tempDirectoryName = Path.GetRandomFileName();
                string intTempPath = Path.Combine(tempPath, tempDirectoryName);

                string tempSysPath = Path.Combine(intTempPath, sysXMLfile);
                string tempRSFPath = Path.Combine(intTempPath, "controller.rsf");
                string tempKeyIdPath = Path.Combine(intTempPath, "key.id");
                string tempProgIdPath = Path.Combine(intTempPath, "program.id");

                Directory.CreateDirectory(intTempPath);

                //
                // Create the program.id file if not available or update if already
                // available
                //
                List<ProductId> prodList = new List<ProductId>();

                foreach (var product in settings.GetProductsSequence())
                    prodList.Add(product.ProductIdentity);

                //
                // Update system file
                //
                ICollection<OptionManager.SystemFileProductInfo> list = new List<OptionManager.SystemFileProductInfo>();
                // Installed products come from the provider and are matched by case-insensitive
                // name and equal version.
                List<ProductInformation> installedProducts = vcontroller.GetInstalledProducts(id.Name);
                foreach (ProductInformation desiredpi in RobInstallManagerUtility.GetInstallationSequence(settings.Products))
                {
                    foreach (ProductInformation installedpi in installedProducts)
                    {
                        VersionComparer vc = new VersionComparer(
                            installedpi.ProductIdentity.Version,
                            desiredpi.ProductIdentity.Version);
                        if (installedpi.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == desiredpi.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture)
                            && vc.VersionEquality)
                        {
                            OptionManager.SystemProductInfo sysinfo = new OptionManager.SystemProductInfo();
                            sysinfo.ProductInstallationPath = installedpi.ProductInstallationPath;
                            sysinfo.ProductIdentity = new OptionManager.ProductId(desiredpi.ProductIdentity.Name,
                                desiredpi.ProductIdentity.Version, desiredpi.Id);
                            OptionManager.SystemFileProductInfo sysfileprodinfo = null;
                            // Unlike the older overload, there is no check that the product has
                            // selected options before the entry is built.
                            sysfileprodinfo = new OptionManager.SystemFileProductInfo(sysinfo, RobInstallManagerUtility.GetProductSelectedOptions(desiredpi.Id, settings.OptionMngrObject));
                            if (sysfileprodinfo == null) { break; }
                            sysfileprodinfo.LicenseSerialNumber = settings.OptionMngrObject.RobotWareLicenseSerialNumber;
                            sysfileprodinfo.ProductType = desiredpi.ProductIdentity.Name;
                            sysfileprodinfo.RoboticsOptionObject = settings.OptionMngrObject;
                            sysfileprodinfo.SystemFilePath = tempSysPath;
                            sysfileprodinfo.SystemName = id.Name;
                            list.Add(sysfileprodinfo);
                            break;
                        }
                    }
                }
                // system.xml goes to tempSysPath through each entry, while key.id and
                // controller.rsf get explicit temp paths.
                settings.SaveSystemFile(list);
                settings.SaveKeyIdFile(tempKeyIdPath);
                settings.SaveToFile(tempRSFPath);
                RobInstallManagerUtility.CreateProgramId(tempProgIdPath, prodList, ProductPath, IsCreateSystem);
                //
                // Update the settings via HostData Provider
                //
                if (!vcontroller.UpdateSettings(prodList, id.Name, intTempPath))
                {
                    // A provider refusal leaves through the catch below as
                    // InternalSystemException.
                    throw new ProductSettingsException("The settings could not be applied to the system " + id.Name);
                }
                //
                // Delete the temp directory
                //
                Directory.Delete(intTempPath, true);
                return RestartMode.IStart;
            }
            catch (Exception ex)
            {
                // All failures are wrapped with the full inner-exception text.
                throw new InternalSystemException(CollectInnerExceptionMessage(ex));
            }
        }
        #endregion

        /// <summary>
        /// Builds a ControllerSystem2 from provider info, Settings2, the license files and the
        /// products named by the media entries in system.xml, each tagged with its place in the
        /// settings order.
        /// </summary>
        public ControllerSystem2 GetSystemInformation2(String name)
        {
            ControllerSystem2 system = null;

            try
            {
                // The system.xml path comes from id.Uri, not from the SysXmlPath property.
                string xmlFile = Path.Combine(id.Uri, sysXMLfile);
                // Throws SystemCorruptedException if internal/controller.rsf is missing.
                string rsfFile = GetSettingsFile();

                SystemInfo info = vcontroller.GetControllerInfo(name, xmlFile, rsfFile);
                
                // A null info means the provider does not know the system.
                if (info == null)
                    throw new SystemNotFoundException("System not exist in controller");

                system = new ControllerSystem2(info);
                // Settings2 is read from the same controller.rsf checked above.
                system.SelectedSettings2 = GetSettings2();


                // GetLicense throws when no .rlf file exists, so a system without licenses cannot
                // be queried here.
                foreach (LicenseInformation license in GetLicense())
                    system.AddLicense(license);


                // Each product is tagged in place before it is added, so the stored objects carry
                // the sequence.
                using (var pi = GetProductsInSystem().GetEnumerator())
                {
                    while (pi.MoveNext())
                    {
                        if (system.SelectedSettings2.Products.Any(p => p.Id == pi.Current.Id))
                        {
                            // Example: settings products [A, B, C] and a media product with id C
                            // give sequence 2; products not in the settings get null.
                            pi.Current.InstallationSequence = system.SelectedSettings2.Products.ToList().FindIndex(pid => pid.Id == pi.Current.Id);
                        }
                        else
                        {
                            pi.Current.InstallationSequence = null;
                        }
                        system.AddProduct(pi.Current);
                    }
                }
            }
            catch (InternalSystemException ex)
            {
                // Only InternalSystemException is caught and rewrapped; SystemCorruptedException,
                // SystemNotFoundException and others reach the caller unchanged.
                throw new InternalSystemException(CollectInnerExceptionMessage(ex));
            }
            return system;
        }
        

        #region Helper Methods
        /// <summary>
        /// Path of internal/controller.rsf, which the settings readers and the provider calls need;
        /// a missing file raises SystemCorruptedException.
        /// </summary>
        internal string GetSettingsFile()
        {
            string rsfFile = Path.Combine(id.Uri, internalDir, "controller.rsf");
            if (!File.Exists(rsfFile))
                throw new SystemCorruptedException("Setting file is missing");
            return rsfFile;
        }

        /// <summary>
        /// Copies each file in turn; an IOException on one file is ignored so the rest are still
        /// tried, while other exceptions stop the loop.
        /// </summary>
        internal void InstallLicense(IEnumerable<String> licenseFiles)
        {
            foreach (string s in licenseFiles)
            {
                try
                {
                    InstallLicense(s);
                }
                catch (IOException)
                {

                }
            }
        }

        /// <summary>
        /// Copies a license into the license folder under its own file name, using
        /// internal/CtrlData/license if it exists and internal/license otherwise.
        /// </summary>
        internal void InstallLicense(String licenseFile)
        {
            string filename = Path.GetFileName(licenseFile);
            string licenseFolder = Path.Combine(id.Uri, INTERNAL, CtrlData, LICENSE);
            if (!Directory.Exists(licenseFolder))
                licenseFolder = Path.Combine(id.Uri, INTERNAL, LICENSE);
            try
            {
                // File.Copy does not overwrite, so a file with the same name already there raises
                // IOException.
                File.Copy(licenseFile, Path.Combine(licenseFolder, filename));
            }
            catch (IOException)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes every .rlf file whose parsed LicenseInformation equals the given license, and
        /// throws if none matched.
        /// </summary>
        internal void UnInstallLicense(LicenseInformation license)
        {
            DirectoryInfo licenseDirectory = new DirectoryInfo(Path.Combine(id.Uri, INTERNAL, CtrlData, LICENSE));
            if (!licenseDirectory.Exists)
                licenseDirectory = new DirectoryInfo(Path.Combine(id.Uri, INTERNAL, LICENSE));
            bool licenseFoundflag = false;
            // Each file is parsed to compare its contents, so two files holding the same license
            // are both removed.
            foreach (var fi in licenseDirectory.GetFiles("*.rlf"))
            {
                LicenseInformation licinfo = new LicenseInformation(fi.FullName);
                if (licinfo.Equals(license))
                {
                    File.Delete(fi.FullName);
                    licenseFoundflag = true;
                }
            }
            if (!licenseFoundflag)
                throw new LicenseNotFoundException("License not found");
        }

        /// <summary>
        /// Does nothing for this controller type.
        /// </summary>
        public void RestartController(RestartMode restartMode)
        {

        }

        /// <summary>
        /// Not offered for this controller type.
        /// </summary>
        public bool HasLoggedInUserInstallationGrants()
        {
            throw new NotSupportedException();
        }

        [Obsolete("GetSettings is deprecated. Use GetSettings2 instead")]
        internal Settings GetSettings()
        {
            // Parses controller.rsf; throws SystemCorruptedException if the file is missing.
            return new Settings(GetSettingsFile());
        }

        internal Settings2 GetSettings2()
        {
            // Same source file as GetSettings, read into the Settings2 model.
            return new Settings2(GetSettingsFile());
        }
        /// <summary>
        /// Same result as GetLicenses.
        /// </summary>
        internal IEnumerable<LicenseInformation> GetLicense()
        {
            return GetLicenses();
        }
        /// <summary>
        /// Reads every .rlf file in the license folder; it never returns an empty list, because a
        /// missing folder or zero files throws SystemCorruptedException.
        /// </summary>
        internal IEnumerable<LicenseInformation> GetLicenses()
        {
            List<LicenseInformation> licenses = new List<LicenseInformation>();
            string licenseFolder = Path.Combine(id.Uri, INTERNAL, CtrlData, LICENSE);
            if (!Directory.Exists(licenseFolder))
            {
                licenseFolder = Path.Combine(id.Uri, INTERNAL, LICENSE);
                // Reached only when neither license location exists.
                if (!Directory.Exists(licenseFolder))
                   throw new SystemCorruptedException("license folder does not exist");
            }
            DirectoryInfo licenseDirectory = new DirectoryInfo(licenseFolder);
            foreach(var fi in licenseDirectory.GetFiles("*.rlf"))
            {
                LicenseInformation licinfo = new LicenseInformation(fi.FullName);
                licenses.Add(licinfo);
            }
            // An existing but empty license folder is treated as a corrupted system.
            if (licenses.Count() == 0)
                throw new SystemCorruptedException("license files are missing");
            return licenses;
        }

        /// <summary>
        /// Writes the product and database pointer files only when the location exists; it returns
        /// true in either case.
        /// </summary>
        internal bool CreateSoftLinkToController(string productLocation)
        {
            if (Directory.Exists(productLocation))
            {
                CreateProductXML(productLocation);
                CreateDatabaseXML(productLocation);
            }
            return true;
        }

        /// <summary>
        /// Writes PRODUCTS/product.xml with a Products/Product element holding the location in its
        /// Path attribute; GetProductsPath reads that attribute when PRODLIST.XML is absent.
        /// </summary>
        private void CreateProductXML(String productLocation)
        {
            // The PRODUCTS folder is not created here, so it must already exist for
            // XmlWriter.Create to succeed.
            using (XmlWriter writer = System.Xml.XmlWriter.Create
                (Path.Combine(Path.Combine(id.Uri, "PRODUCTS"), "product.xml")))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Products");
                writer.WriteStartElement("Product");
                // Looks for a network drive whose letter matches the location's root in order to
                // set vcOnNw.
                DriveInfo[] drive = DriveInfo.GetDrives();
                // Letters are compared as the text before ':', e.g. root "Z:\" and drive name
                // "Z:\" both give "Z"; the comparison is case-sensitive.
                string root = Path.GetPathRoot(productLocation);
                foreach (var networkDrive in drive)
                {
                    string driveName = networkDrive.Name;
                    // DriveType is compared through its string form "Network".
                    if (networkDrive.DriveType.ToString() == "Network" && driveName.Split(':')[0] == root.Split(':')[0])
                    {
                        writer.WriteAttributeString("Path", productLocation);
                        vcOnNw = true;
                        break;
                    }
                }
                // Reached when no network match was found on this call or an earlier one.
                if (!vcOnNw)
                {
                    writer.WriteAttributeString("Path", productLocation);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
        /// <summary>
        /// Gets the physical location of the media containing products
        /// </summary>
        /// <returns></returns>
        internal string GetProductsPath()
        {
            // The provider's internal/PRODLIST.XML with its installPath attribute is preferred
            // over the PRODUCTS/product.xml written by CreateProductXML.
            string productxmlpath = System.IO.Path.Combine(id.Uri, internalDir, "PRODLIST.XML");
            string productxmlAttribute = "installPath";
            if (!System.IO.File.Exists(productxmlpath))
            {
                productxmlpath = Path.Combine(id.Uri, "PRODUCTS", "product.xml");
                productxmlAttribute = "Path";
            }
            XmlDocument document = new XmlDocument();
            // Load throws if neither file exists, so modify calls fail at manager creation on a
            // system with no product pointer.
            document.Load(productxmlpath);
            XPathNavigator navigator = document.CreateNavigator();
            // SelectSingleNode returns null when no /Products/Product element exists, which makes
            // this line throw.
            var productPath = navigator.SelectSingleNode("/Products/Product").GetAttribute(productxmlAttribute, "");
            // The stored path is mapped to the current media location before it is used as the
            // product root.
            return RobInstallManager.GetCurrentMediaPath(productPath);
        }

        /// <summary>
        /// Writes internal/ctrl/database.xml with a Products/Database element whose Path attribute
        /// holds the location; the drive check and vcOnNw update work as in CreateProductXML.
        /// </summary>
        private void CreateDatabaseXML(String databaseLocation)
        {
            // The internal/ctrl folder must already exist; ValidateSystem treats its absence as
            // corruption.
            using (XmlWriter writer = System.Xml.XmlWriter.Create
                (Path.Combine(Path.Combine(id.Uri, INTERNAL, CTRL), "database.xml")))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Products");
                writer.WriteStartElement("Database");
                DriveInfo[] drive = DriveInfo.GetDrives();
                string root = Path.GetPathRoot(databaseLocation);
                foreach (var networkDrive in drive)
                {
                    string driveName = networkDrive.Name;
                    if (networkDrive.DriveType.ToString() == "Network" && driveName.Split(':')[0] == root.Split(':')[0])
                    {
                        writer.WriteAttributeString("Path", databaseLocation);
                        vcOnNw = true;
                        break;
                    }
                }
                if (!vcOnNw)
                {
                    writer.WriteAttributeString("Path", databaseLocation);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Lists the products referenced by system.xml: each media element's path is mapped to the
        /// current media location, duplicates are dropped, and each existing folder yields one
        /// ProductInformation from a manifest file.
        /// </summary>
        internal IEnumerable<ProductInformation> GetProductsInSystem()
        {
            List<ProductInformation> products = new List<ProductInformation>();
            string sysFilePath = Path.Combine(id.Uri, sysXMLfile);
            List<string> mediaPaths = new List<string>();
            // system.xml must exist; otherwise SystemCorruptedException is raised before any
            // reading.
            if (!File.Exists(sysFilePath))
            {
                throw new SystemCorruptedException("system.xml does not exist");
            }
            using (XmlReader reader = XmlReader.Create(sysFilePath))
            {
                while (reader.Read())
                {
                    // Element names are matched case-insensitively, so "Media" and "MEDIA" both
                    // count.
                    if (reader.IsStartElement() && reader.Name.ToLower(CultureInfo.InvariantCulture) == "media")
                    {
                        String mediaPath = RobInstallManager.GetCurrentMediaPath(reader["path"]);
                        // Duplicates are dropped while first-seen order is kept, so each media
                        // folder gives at most one product.
                        if (!mediaPaths.Contains(mediaPath))
                            mediaPaths.Add(mediaPath);
                    }
                }
            }
            // Media folders that no longer exist are skipped without error.
            foreach (var path in mediaPaths)
            {
                if (Directory.Exists(path))
                {
                    // Takes the first .rmf in the folder's top level as returned by GetFiles; a
                    // folder without one makes First throw InvalidOperationException.
                    String manifestPath = Directory.GetFiles(path, "*" + ".rmf", SearchOption.TopDirectoryOnly).ToList().First();
                    products.Add(new ProductInformation(manifestPath));
                }
            }
            return products;
        }

        /// <summary>
        /// Joins ToString of the exception and each inner exception, each after a newline, so the
        /// result starts with "\n"; a null input gives an empty string.
        /// </summary>
        private string CollectInnerExceptionMessage(Exception ex)
        {
            string concatenatedExceptionMessage = string.Empty;
            while (ex != null)
            {
                // Walks InnerException until null, adding outer exceptions before inner ones.
                concatenatedExceptionMessage = concatenatedExceptionMessage + "\n" + ex.ToString();
                ex = ex.InnerException;
            }
            return concatenatedExceptionMessage;
        }
        #endregion
    }
}
