/*
 * Creates, finds, connects to and deletes virtual controllers on disk, and reports progress while
 * one is being created. The create methods check the system description, install each product not
 * named bootserver through a ProductInstallationManager, build the controller's folder tree, then
 * install licenses and apply settings through a VCController, writing progressInfo at each stage.
 * GetVCCreationProgress is polled while a create runs. It reads the shared fields currentProgress,
 * oneProductMaximumLimit, prodInstallationmanager and productId to turn the installer's own
 * percentage into an overall figure. The ControllerId overloads of Connect and Connect2 cache
 * VCController handles in VCHolder, keyed by controller folder, and deleting a controller drops
 * its entry. Private helpers build the system.xml and settings paths and read the product folder
 * from system.xml or PRODUCTS\product.xml.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml;
using System.Linq;

using System.Text.RegularExpressions;
using System.Globalization;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Having the functions required to work with virtual controllers.
    /// </summary>
    public class RobInstallManager
    {
        /// <summary>
        /// Responsible for handling and tracking progress information during operations
        /// </summary>
        internal ProgressInformation progressInfo { get; set; }
        /// <summary>
        /// Set by the create methods just before products are installed, and left in place
        /// afterwards. GetVCCreationProgress polls it and does nothing while it is still null.
        /// </summary>
        private ProductInstallationManager prodInstallationmanager;
        /// <summary>
        /// Points of the 0 to 100 scale given to product installation as a whole. The license,
        /// settings and completion stages use the fixed values 95, 99 and 100, and currentProgress
        /// is set to this value plus 5 (95) to mark installation as ended.
        /// </summary>
        private const int allProductsMaximumLimit = 90;
        /// <summary>
        /// Points earned by products fully installed in the current create. It grows by
        /// oneProductMaximumLimit each time Install returns.
        /// </summary>
        private int currentProgress;
        /// <summary>
        /// Each product's share of the 90 points, found by integer division: 3 products give 90 / 3
        /// = 30. It is set to 0 when installation ends or fails, and that stops the progress poll.
        /// </summary>
        private int oneProductMaximumLimit;
        /// <summary>
        /// Identity of the product currently being installed, read by GetVCCreationProgress for its
        /// task text.
        /// </summary>
        private ProductId productId;
        
        /// <summary>
        /// Used when the create methods build the folder tree. internalDir holds the same text and
        /// is used for the settings path and by FindVirtualControllers.
        /// </summary>
        private string internalDirName = "internal";
        private string internalDir = "internal";
        /// <summary>
        /// Name of the system description file that GetProductPath reads and that
        /// CreateVirtualController2 and Connect2 hand to VCController.
        /// </summary>
        private string sysXML = "system.xml";

        /// <summary>
        /// license and ctrl are created under internal, and PRODUCTS directly under the system
        /// folder. HOME is only looked for by FindVirtualControllers.
        /// </summary>
        private string licenseDirName = "license";
        private string dbDirName = "ctrl";
        private string productDirName = "PRODUCTS";
        private string homeDirName = "HOME";

        /// <summary>
        /// Version name of the product being installed, shown in ModuleName by the progress poll.
        /// </summary>
        private string productVersionName = string.Empty;

        /// <summary>
        /// Controller handles keyed by controller folder path (ControllerId.Uri). It is filled by
        /// the ControllerId overloads of Connect and Connect2 and pruned by
        /// DeleteVirtualController.
        /// </summary>
        private Dictionary<string, VCController> VCHolder = new Dictionary<string, VCController>();

        /// <summary>
        /// Constructor of RobInstallManager class
        /// </summary>
        public RobInstallManager()
        {
            // Starts in the idle state (0 %, "No Task", NoStatus), the same state most public
            // methods reset to on entry.
            progressInfo = new ProgressInformation();
            progressInfo.Percent = 0;
            progressInfo.TaskName = "No Task";
            progressInfo.ProgressStatus = ProgressStatus.NoStatus;
        }
        
        /// <summary>
        /// Virtual controller created with the given configuration.
        /// </summary>
        /// <param name="cSys">System information</param>
        /// <param name="controllerLocation">Path where the virtual controller will pbe created</param>
        /// <param name="productsInstallationParentPath">Path from where the product will be installed</param>
        /// <returns></returns>
        [Obsolete("CreateVirtualController is deprecated, please use CreateVirtualController2 instead.")]
        public IController CreateVirtualController(ControllerSystem cSys, string controllerLocation, string productsInstallationParentPath)
        {
            // Resets to idle first, so a poll made during the checks below does not show the
            // result of an earlier create.
            progressInfo.Percent = 0;
            progressInfo.TaskName = "No Task";
            progressInfo.ProgressStatus = ProgressStatus.NoStatus;
            // Check for valid Controller Location
            if (!Directory.Exists(controllerLocation))
            {
                // Both folders must already exist; this method creates only the system folder
                // inside controllerLocation.
                throw new InvalidControllerPathException(controllerLocation);
            }

            // Check for valid Products Location
            if (!Directory.Exists(productsInstallationParentPath))
            {
                throw new InvalidProductsInstallationPathException(productsInstallationParentPath);
            }

            // Check for valid system
            if (cSys == null)
            {
                // This null check comes after the two folder checks, so a missing folder is
                // reported even when cSys is null.
                throw new ArgumentException("Given ControllerSystem object is null");
            }

            // Check for valid System Name
            if (string.IsNullOrEmpty(cSys.Information.Name))
            {
                throw new InValidSystemInfoException("system name is NullOrEmpty");
            }
            
            // Check for valid System Description
            if (string.IsNullOrEmpty(cSys.Information.Description))
            {
                // An absent description becomes an empty string before it is passed to CreateVC.
                cSys.Information.Description = "";
            }

            // check if system has RobotWare product
            ProductInformation robotWare = null;
            // Checks run in this order: products present, settings present and made by the
            // settings manager, no folder clash, the required product found, add-ins allowed. The
            // first one that fails raises its exception.
            if (cSys.GetProducts().Count() == 0)
                throw new ProductNotFoundException(cSys.Information.Name + " does not have any products");

            if (cSys.SelectedSettings == null)
                throw new SettingsNotFoundException(cSys.Information.Name + " does not have any settings");
            
            if (!cSys.SelectedSettings.isSettingsGeneratedBySettingsManager)
                throw new SettingsNotFoundException(cSys.Information.Name + " does not have any settings which is GeneratedBySettingsManager");
                                   
            //Cheking for unique System name creation path
            string systemPath = Path.Combine(controllerLocation, cSys.Information.Name);
            // A folder with the system name raises before any product is installed, so an existing
            // controller is never written over.
            if (Directory.Exists(systemPath))
            {
                throw new ControllerAlreadyExistException();
            }
            string addinNotALowedForPreparedRW = String.Empty;
            
            foreach (ProductInformation pr in cSys.GetProducts())
            {
                // Names are lower-cased with the invariant culture, so the comparison ignores case
                // in any locale.
                if (pr.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware")
                {
                    robotWare = pr;
                    break;
                }
            }
            if(robotWare == null)
                throw new ProductNotFoundException(cSys.Information.Name + " does not have RobotWare Product");

            // Counts only the products the install loop below will install, because both skip
            // bootserver. The required product found above guarantees a count of at least 1.
            int noOfProducts=0;
            foreach (ProductInformation pr in cSys.GetProducts())
            {
                if (pr.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) != "bootserver")
                {
                    noOfProducts++;
                }
            }

            // The out value names the add-in that blocked the check and goes into the exception
            // message.
            if (!(RobInstallManagerUtility.IsNonDravevioAddinInstallable(cSys, out addinNotALowedForPreparedRW)))
            {
                throw new NonABBRWAddinPreparedOptionNotSelectedOrLicensedException(addinNotALowedForPreparedRW);
            }

            
            // Example: 4 installable products give 90 / 4 = 22 points each. The 2 points lost to
            // rounding are never added, so progress reaches 88 and then jumps to 95.
            oneProductMaximumLimit = allProductsMaximumLimit / noOfProducts;
            currentProgress = 0;
            try
            {
                
                // A fresh installation manager is made for each create. The poll starts reading it
                // as soon as this field and the share above are set.
                prodInstallationmanager = new ProductInstallationManager(productsInstallationParentPath);
                foreach (ProductInformation pr in cSys.GetProducts())
                {
                   
                    if (pr.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) != "bootserver")
                    {
                        // productId and productVersionName are updated before Install, so a poll
                        // during Install names the product in progress.
                        productId = new ProductId(pr.ProductIdentity.Name, pr.ProductIdentity.Version);
                        productVersionName = pr.VersionName;
                        InstallProductContext installProductContext = prodInstallationmanager.GetInstallProductContext(pr);
                        // The product's own payload path replaces whatever package path the
                        // context came with.
                        installProductContext.ProductPackagesPath = pr.ProductPayloadPath;
                        prodInstallationmanager.Install(installProductContext);
                        // Added only after Install returns, so while a product installs the poll
                        // adds its partial percent on top of this value.
                        currentProgress += oneProductMaximumLimit;
                        
                    }
                }
            }
            catch (Exception ex)
            {
                // Sets currentProgress to 95 and the share to 0 so polling stops, then puts
                // progressInfo back to idle. The system folder has not been made yet, so nothing
                // is deleted here.
                currentProgress = allProductsMaximumLimit + 5;
                oneProductMaximumLimit = 0;
                progressInfo.Percent = 0;
                progressInfo.TaskName = "No Task";
                progressInfo.ProgressStatus = ProgressStatus.NoStatus;
                throw new ProductInstallationFailedException("Product installation failed for new system " + ex.Message);
            }
            // The same two values on success stop the poll, so the license and settings stages
            // written below are not overwritten by it.
            currentProgress = allProductsMaximumLimit + 5;
            oneProductMaximumLimit = 0;
            // Creates system structure
            try
            {
                // Builds <controllerLocation>\<name> containing internal\license, internal\ctrl
                // and PRODUCTS.
                Directory.CreateDirectory(systemPath);

                string intDir = Path.Combine(systemPath, internalDirName);
                Directory.CreateDirectory(intDir);
                Directory.CreateDirectory(Path.Combine(intDir, licenseDirName));
                Directory.CreateDirectory(Path.Combine(intDir, dbDirName));
                Directory.CreateDirectory(Path.Combine(systemPath, productDirName));

                // Uses the three-argument VCController. CreateVirtualController2 also passes the
                // system.xml and settings paths.
                VCController vc = new VCController(cSys.Information.Name, controllerLocation, productsInstallationParentPath);

                // The controller is created and linked to the products folder before any license
                // or setting is applied.
                vc.CreateVC(cSys.Information.Name, cSys.Information.Description);                
                
                vc.CreateSoftLinkToController(productsInstallationParentPath);

                // create list of license paths
                List<string> licenseFiles = new List<string>();
                // Collects only the file paths; with no licenses an empty list is passed on.
                foreach (LicenseInformation licenseInfo in cSys.GetLicenses())
                {
                    licenseFiles.Add(licenseInfo.Path);                    
                }

                // installing the given licenses into the controller
                progressInfo.Percent = 95;
                progressInfo.TaskName = "Installing required licenses for system " + cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.InstallingLicense;
                // Licenses are installed before settings are applied. The fixed points 95, 99 and
                // 100 follow the 90 used by installation.
                vc.InstallLicense(licenseFiles);

                // set the given settings in the controller
                progressInfo.Percent = 99;
                progressInfo.TaskName = "Updating required settings for system " + cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.UpdatingSettings;
                vc.UpdateSettings(cSys.SelectedSettings, true);

                progressInfo.Percent = 100;
                progressInfo.TaskName = "System " + cSys.Information.Name + " is created successfully";
                progressInfo.ProgressStatus = ProgressStatus.Completed;
                // The returned handle is not stored in VCHolder, so a later Connect builds its own
                // handle.
                return vc;
            }
            catch (Exception ex)
            {
                // Any failure while building the tree, installing licenses or applying settings
                // removes the whole system folder, so a later create with the same name passes the
                // clash check again.
                currentProgress = allProductsMaximumLimit + 5;
                oneProductMaximumLimit = 0;
                progressInfo.Percent = 0;
                progressInfo.TaskName = "No Task";
                progressInfo.ProgressStatus = ProgressStatus.NoStatus;
                // Checked because the failure may have come from the first CreateDirectory, before
                // the folder existed.
                if (Directory.Exists(systemPath))
                {
                    Directory.Delete(systemPath, true);
                }
                throw new SystemCreationFailedException("system creation failed due to " + ex.Message);            
            }
        }

        /// <summary>
        /// Virtual controller created with the given configuration.
        /// </summary>
        /// <param name="cSys">System information</param>
        /// <param name="controllerLocation">Path where the virtual controller will pbe created</param>
        /// <param name="productsInstallationParentPath">Path from where the product will be installed</param>
        /// <returns>IController2 Object</returns>
        public IController2 CreateVirtualController2(ControllerSystem2 cSys, string controllerLocation, string productsInstallationParentPath)
        {
            // Same flow as CreateVirtualController, for ControllerSystem2. It uses
            // SelectedSettings2 and IsNonDravevioAddinInstallable2, passes the system.xml and
            // settings paths to VCController, and sets ModuleName to the system name at every
            // stage it writes.
            progressInfo.Percent = 0;
            progressInfo.TaskName = "No Task";
            progressInfo.ProgressStatus = ProgressStatus.NoStatus;
            // Check for valid Controller Location
            if (!Directory.Exists(controllerLocation))
            {
                throw new InvalidControllerPathException(controllerLocation);
            }

            // Check for valid Products Location
            if (!Directory.Exists(productsInstallationParentPath))
            {
                throw new InvalidProductsInstallationPathException(productsInstallationParentPath);
            }

            // Check for valid system
            if (cSys == null)
            {
                throw new ArgumentException("Given ControllerSystem object is null");
            }

            // Check for valid System Name
            if (string.IsNullOrEmpty(cSys.Information.Name))
            {
                throw new InValidSystemInfoException("system name is NullOrEmpty");
            }

            // Check for valid System Description
            if (string.IsNullOrEmpty(cSys.Information.Description))
            {
                cSys.Information.Description = "";
            }

            // check if system has RobotWare product
            ProductInformation robotWare = null;
            if (cSys.GetProducts().Count() == 0)
                throw new ProductNotFoundException(cSys.Information.Name + " does not have any products");

            // Only SelectedSettings2 is checked and applied here.
            if (cSys.SelectedSettings2 == null)
                throw new SettingsNotFoundException(cSys.Information.Name + " does not have any settings");

            if (!cSys.SelectedSettings2.isSettingsGeneratedBySettingsManager)
                throw new SettingsNotFoundException(cSys.Information.Name + " does not have any settings which is GeneratedBySettingsManager");

            //Cheking for unique System name creation path
            string systemPath = Path.Combine(controllerLocation, cSys.Information.Name);
            // Checked before installation, as in the older method, so a clash costs no install
            // time.
            if (Directory.Exists(systemPath))
            {
                throw new ControllerAlreadyExistException();
            }
            string addinNotALowedForPreparedRW = String.Empty;

            foreach (ProductInformation pr in cSys.GetProducts())
            {
                if (pr.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware")
                {
                    robotWare = pr;
                    break;
                }
            }
            if (robotWare == null)
                throw new ProductNotFoundException(cSys.Information.Name + " does not have RobotWare Product");

            // Counted with the same bootserver rule as the loop below, so the shares add up to at
            // most 90.
            int noOfProducts = 0;
            foreach (ProductInformation pr in cSys.GetProducts())
            {
                if (pr.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) != "bootserver")
                {
                    noOfProducts++;
                }
            }

            // The second variant of the add-in check, taking ControllerSystem2. Its out value
            // becomes the exception message.
            if (!(RobInstallManagerUtility.IsNonDravevioAddinInstallable2(cSys, out addinNotALowedForPreparedRW)))
            {
                throw new NonABBRWAddinPreparedOptionNotSelectedOrLicensedException(addinNotALowedForPreparedRW);
            }


            // Example: 3 installable products give 30 points each, so progress reads 30, 60 and 90
            // as each Install returns.
            oneProductMaximumLimit = allProductsMaximumLimit / noOfProducts;
            currentProgress = 0;
            try
            {

                prodInstallationmanager = new ProductInstallationManager(productsInstallationParentPath);
                foreach (ProductInformation pr in cSys.GetProducts())
                {

                    if (pr.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) != "bootserver")
                    {
                        // Written before Install so the poll reports this product while it
                        // installs.
                        productId = new ProductId(pr.ProductIdentity.Name, pr.ProductIdentity.Version);
                        productVersionName = pr.VersionName;
                        InstallProductContext installProductContext = prodInstallationmanager.GetInstallProductContext(pr);
                        installProductContext.ProductPackagesPath = pr.ProductPayloadPath;
                        prodInstallationmanager.Install(installProductContext);
                        currentProgress += oneProductMaximumLimit;

                    }
                }
            }
            catch (Exception ex)
            {
                currentProgress = allProductsMaximumLimit + 5;
                oneProductMaximumLimit = 0;
                progressInfo.Percent = 0;
                progressInfo.TaskName = "No Task";
                // Even on reset the module name is kept as the system name, unlike the older
                // method.
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.NoStatus;
                throw new ProductInstallationFailedException("Product installation failed for new system " + ex.Message);
            }

            // Stops the poll before the later stages write their own fixed percentages.
            currentProgress = allProductsMaximumLimit + 5;
            oneProductMaximumLimit = 0;
            // Creates system structure
            try
            {
                Directory.CreateDirectory(systemPath);

                string intDir = Path.Combine(systemPath, internalDirName);
                Directory.CreateDirectory(intDir);
                Directory.CreateDirectory(Path.Combine(intDir, licenseDirName));
                Directory.CreateDirectory(Path.Combine(intDir, dbDirName));
                Directory.CreateDirectory(Path.Combine(systemPath, productDirName));


                // Both paths are derived only from the name and location:
                // <controllerLocation>\<name>\system.xml and
                // <controllerLocation>\<name>\internal\controller.rsf.
                string systemXmlPath = GetSystemXmlPath(cSys.Information.Name, controllerLocation);
                string settingsPath = GetSettingsPath(cSys.Information.Name, controllerLocation);
                VCController vc = new VCController(cSys.Information.Name, controllerLocation, productsInstallationParentPath, systemXmlPath, settingsPath);

                vc.CreateVC(cSys.Information.Name, cSys.Information.Description);

                vc.CreateSoftLinkToController(productsInstallationParentPath);

                // create list of license paths
                List<string> licenseFiles = new List<string>();
                foreach (LicenseInformation licenseInfo in cSys.GetLicenses())
                {
                    licenseFiles.Add(licenseInfo.Path);
                }

                // installing the given licenses into the controller
                progressInfo.Percent = 95;
                progressInfo.TaskName = "Installing required licenses for system " + cSys.Information.Name;
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.InstallingLicense;
                vc.InstallLicense(licenseFiles);

                // set the given settings in the controller
                progressInfo.Percent = 99;
                progressInfo.TaskName = "Updating required settings for system " + cSys.Information.Name;
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.UpdatingSettings;
                // Applies SelectedSettings2 with the same true flag the older method passes.
                vc.UpdateSettings(cSys.SelectedSettings2, true);

                progressInfo.Percent = 100;
                progressInfo.TaskName = "System " + cSys.Information.Name + " is created successfully";
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.Completed;
                return vc;
            }
            catch (Exception ex)
            {
                currentProgress = allProductsMaximumLimit + 5;
                oneProductMaximumLimit = 0;
                progressInfo.Percent = 0;
                progressInfo.TaskName = "No Task";
                progressInfo.ModuleName = cSys.Information.Name;
                progressInfo.ProgressStatus = ProgressStatus.NoStatus;
                // On failure the partly built system folder is deleted recursively before the
                // wrapped exception is thrown.
                if (Directory.Exists(systemPath))
                {
                    Directory.Delete(systemPath, true);
                }
                throw new SystemCreationFailedException("system creation failed due to " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the Virtual Controller Creation Progress
        /// </summary>
        /// <param name="vcName"> Name of the Virtual Controller, whose progress is requested</param>
        /// <returns></returns>
        public ProgressInformation GetVCCreationProgress(string vcName)
        {
            // Polls only while products are being installed. The create methods set
            // currentProgress to 95 and oneProductMaximumLimit to 0 once installation ends or
            // fails, so later license, settings and completion states written by the create
            // methods are not overwritten here. The share is read once, as the create methods
            // zero it on their own thread.
            int oneProductShare = oneProductMaximumLimit;
            if (currentProgress < allProductsMaximumLimit && oneProductShare != 0 && prodInstallationmanager != null)
            {
                // The installer's percentage for the product currently being installed, from 0 to
                // 100.
                int currentPercent = prodInstallationmanager.PollOnInstallationProgress();
                if (currentPercent == 0)
                {
                    // Shows the points of products already done, and at least 1 rather than 0 so
                    // a started installation is not mistaken for the idle state.
                    progressInfo.Percent = Math.Max(currentProgress, 1);
                }
                else if (currentPercent == 100)
                {
                    // A finished product shows only the points already counted. Its share is added
                    // by the create loop once Install returns, so it is not counted twice.
                    progressInfo.Percent = currentProgress;
                }
                else
                {                    
                    // Scales the installer's 0-100 value into this product's share.
                    // oneProductShare is between 1 and 90 whenever this runs, so 100 /
                    // oneProductShare is at least 1. Example: share 30 gives 100 / 30 = 3,
                    // and 60 % gives 60 / 3 = 20, added to the points of products already done.
                    int productPercent = currentPercent / (100 / oneProductShare);
                    int totalPercent = currentProgress + productPercent;
                    progressInfo.Percent = totalPercent;
                }
                // productId is null until the first product of any create on this instance has
                // started, and afterwards it keeps the last product set.
                if (productId != null)
                {
                    progressInfo.TaskName = "Installing required product " + productId.Name + " " + productId.Version + " for System " + vcName;
                    progressInfo.ModuleName = productId.Name + " " + productVersionName;
                }
                else
                {
                    progressInfo.TaskName = "Installing required product for System " + vcName;
                    progressInfo.ModuleName = vcName;
                }
                // Reported only while product installation is running; the other stages set their
                // own status in the create methods.
                progressInfo.ProgressStatus = ProgressStatus.InstallingProduct;
            }
            // Outside installation the same progressInfo object is returned unchanged, holding
            // whatever another method wrote last.
            return progressInfo;
        }

        /// <summary>
        /// Virtual controller is deleted.
        /// </summary>
        /// <param name="controllerName">Name of the virtual controller</param>
        /// <param name="controllerPath">Path where the virtual controller is present</param>
        public void DeleteVirtualController(string controllerName, string controllerPath)
        {
            // Resets progress to idle but leaves ModuleName as it was.
            progressInfo.Percent = 0;
            progressInfo.TaskName = "No Task";
            progressInfo.ProgressStatus = ProgressStatus.NoStatus;
            // Check for valid Controller Name
            if (string.IsNullOrEmpty(controllerName))
            {
                // An empty name raises ControllerDoesNotExistException, not an argument exception.
                throw new ControllerDoesNotExistException("controllerName is NullOrEmpty");
            }

            // Check for valid Controller Location
            if (!Directory.Exists(controllerPath))
            {
                throw new InvalidControllerPathException(controllerPath);
            }

            // A VCController is built only to read its controller id. controllerPath is also
            // passed as the products path.
            string systemXMlPath = GetSystemXmlPath(controllerName, controllerPath);
            string systemSettingsPath = GetSettingsPath(controllerName, controllerPath);
            IController vc = new VCController(controllerName, controllerPath, controllerPath, systemXMlPath, systemSettingsPath);

            // Deletes only when the handle's name equals the given name (ordinal, case-sensitive)
            // and its folder exists; otherwise it throws.
            if (string.Equals(vc.ControllerId.Name, controllerName) &&
                    Directory.Exists(vc.ControllerId.Uri))
            {
                DirectoryInfo rootDir = new DirectoryInfo(vc.ControllerId.Uri);
                // Attributes are reset on the root and on every file and folder below it, because
                // a recursive Delete fails on read-only entries.
                rootDir.Attributes = FileAttributes.Normal;
                FileSystemInfo[] fsInfos = rootDir.GetFileSystemInfos("*", SearchOption.AllDirectories);
                foreach (FileSystemInfo fsInfo in fsInfos)
                {
                    fsInfo.Attributes = FileAttributes.Normal;
                }

                rootDir.Delete(true);
                // The cached handle goes with the controller, so one made again in its place is
                // connected afresh.
                VCHolder.Remove(vc.ControllerId.Uri);
            }
            else
            {
                // Also reached when the name and path point to a folder whose handle reports a
                // different name.
                throw new ControllerDoesNotExistException("Given Name or Path is invalid");
            }
        }

        /// <summary>
        /// Virtual controller is deleted.
        /// </summary>
        /// <param name="controllerId">Controller ID</param>
        public void DeleteVirtualController(ControllerId controllerId)
        {
            // A null id does nothing and throws nothing.
            if (controllerId != null)
            {
                progressInfo.Percent = 0;
                progressInfo.TaskName = "No Task";
                progressInfo.ModuleName = controllerId.Name;
                progressInfo.ProgressStatus = ProgressStatus.NoStatus;

                // Check for valid Controller Name
                if (string.IsNullOrEmpty(controllerId.Name))
                {
                    throw new ControllerDoesNotExistException("controllerName is NullOrEmpty");
                }

                // Check for valid Controller Location
                if (!Directory.Exists(controllerId.Uri))
                {
                    throw new InvalidControllerPathException(controllerId.Uri);
                }

                // Splits the Uri into name and parent folder and reuses the overload above, which
                // resets progress again. Example: Uri C:\VCs\Sys1 gives the path C:\VCs.
                DeleteVirtualController(controllerId.Name, Directory.GetParent(controllerId.Uri).FullName);
            }
        }

        /// <summary>
        /// Establishes the handle to the Controller.
        /// </summary>
        /// <param name="controller">Controller Object</param>
        /// <param name="logOnCredential"></param>
        /// <returns></returns>
        [Obsolete("Connect is deprecated, please use Connect2 instead.")]
        public IController Connect(ControllerEndpoint controller, LogOnCredential logOnCredential)
        {
            progressInfo.Percent = 0;
            progressInfo.TaskName = "No Task";
            progressInfo.ProgressStatus = ProgressStatus.NoStatus;
            // Each call returns a new RobotController; endpoint handles are never cached, unlike
            // the ControllerId overloads.
            return new RobotController(controller, logOnCredential);
        }

        /// <summary>
        /// Establishes the handle to the Controller.
        /// </summary>
        /// <param name="controller">Controller Object</param>
        /// <param name="logOnCredential"></param>
        /// <returns></returns>
        public IController2 Connect2(ControllerEndpoint controller, LogOnCredential logOnCredential)
        {
            progressInfo.Percent = 0;
            progressInfo.TaskName = "No Task";
            progressInfo.ProgressStatus = ProgressStatus.NoStatus;
            // The same RobotController type is returned here, typed as IController2.
            return new RobotController(controller, logOnCredential);
        }
        /// <summary>
        /// Behaves exactly like Connect with an endpoint, returning a new uncached RobotController.
        /// </summary>
        [Obsolete]
        /// <summary>
        /// Establishes the handle to the Controller.
        /// </summary>
        /// <param name="controller">Controller Object</param>
        /// <param name="logOnCredential"></param>
        /// <returns></returns>
        public IController ConnectToRC(ControllerEndpoint controller, LogOnCredential logOnCredential)
        {
            progressInfo.Percent = 0;
            progressInfo.TaskName = "No Task";
            progressInfo.ProgressStatus = ProgressStatus.NoStatus;
            return new RobotController(controller, logOnCredential);
        }

        /// <summary>
        /// Establishes the handle to the virtual controller.
        /// </summary>
        /// <param name="controllerId">Controller Object</param>
        /// <returns></returns>
        [Obsolete("Connect is deprecated, please use Connect2 instead.")]
        public IController Connect(ControllerId controllerId)
        {
            // A null id returns null instead of throwing.
            if (controllerId != null)
            {
                progressInfo.Percent = 0;
                progressInfo.TaskName = "No Task";
                progressInfo.ProgressStatus = ProgressStatus.NoStatus;
                // Check for valid Controller Location
                if (!Directory.Exists(controllerId.Uri))
                {
                    throw new ControllerDoesNotExistException("Given Controller " + controllerId.Name + " does not exist");
                }

                DirectoryInfo directoryInfo = new DirectoryInfo(controllerId.Uri);
                // The product path comes from PRODUCTS\product.xml and is read before the cache
                // check. A missing or broken file therefore throws even when a cached handle
                // exists.
                string productPath = GetProductPathFromProductXml(controllerId.Name, directoryInfo.Parent.FullName);
                // A handle cached by Connect is also returned by Connect2, and the reverse.
                if (!VCHolder.ContainsKey(controllerId.Uri))
                {
                    // Built with three arguments, without the system.xml and settings paths that
                    // Connect2 passes.
                    VCHolder.Add(controllerId.Uri, new VCController(controllerId.Name, directoryInfo.Parent.FullName, productPath));
                }
                else
                {
                    // An existing entry is returned as is, whichever overload made it.
                    return VCHolder[controllerId.Uri];
                }
                return VCHolder[controllerId.Uri];
            }
            return null;
        }

        /// <summary>
        /// Establishes the handle to the virtual controller.
        /// </summary>
        /// <param name="controllerId">Controller Object</param>
        /// <returns></returns>
        public IController2 Connect2(ControllerId controllerId)
        {
            if (controllerId != null)
            {
                progressInfo.Percent = 0;
                progressInfo.TaskName = "No Task";
                // Unlike Connect, this sets ModuleName to the controller name.
                progressInfo.ModuleName = controllerId.Name;
                progressInfo.ProgressStatus = ProgressStatus.NoStatus;
                // Check for valid Controller Location
                if (!Directory.Exists(controllerId.Uri))
                {
                    throw new ControllerDoesNotExistException("Given Controller " + controllerId.Name + " does not exist");
                }

                DirectoryInfo directoryInfo = new DirectoryInfo(controllerId.Uri);
                // The product path comes from the media element of system.xml. Because it is read
                // before the cache check, its exceptions are raised even for a cached controller.
                string productPath = GetProductPath(controllerId.Name, directoryInfo.Parent.FullName);
                string systemXmlPath = GetSystemXmlPath(controllerId.Name, directoryInfo.Parent.FullName);
                string settingsPath = GetSettingsPath(controllerId.Name, directoryInfo.Parent.FullName);

                // Only the first connection to a folder builds a handle; later calls reuse it
                // until the controller is deleted.
                if (!VCHolder.ContainsKey(controllerId.Uri))
                {
                    VCHolder.Add(controllerId.Uri, new VCController(controllerId.Name, directoryInfo.Parent.FullName, productPath, systemXmlPath, settingsPath));
                }
                else
                {
                    return VCHolder[controllerId.Uri];
                }
                return VCHolder[controllerId.Uri];
            }
            return null;
        }
        /// <summary>
        /// Example: path C:\VCs and name Sys1 give C:\VCs\Sys1\system.xml.
        /// </summary>
        private string GetSystemXmlPath(string controllerName, string controllerPath)
        {
            return Path.Combine(controllerPath,  controllerName, sysXML);
        }
        /// <summary>
        /// Example: path C:\VCs and name Sys1 give C:\VCs\Sys1\internal\controller.rsf.
        /// </summary>
        private string GetSettingsPath(string controllerName, string controllerPath)
        {
            return Path.Combine(controllerPath, controllerName, internalDir, "controller.rsf");
        }

        /// <summary>
        /// Reads the product directory from system.xml, not from PRODUCTS\product.xml as
        /// GetProductPathFromProductXml does.
        /// </summary>
        private string GetProductPath(string controllerName, string controllerPath)
        {
            string systemXmlPath = GetSystemXmlPath(controllerName, controllerPath);

            // A missing system.xml is treated as a corrupted system, not as a missing controller.
            if (!File.Exists(systemXmlPath))
            {
                throw new SystemCorruptedException("system.xml does not exist");
            }

            string productDirectory = string.Empty;

            using (XmlReader xmlRead = XmlReader.Create(systemXmlPath))
            {
                while (xmlRead.Read())
                {
                    // Looks for start elements named media, ignoring case, and takes the parent
                    // folder of the path attribute. Example: C:\Media\Product\Sub gives
                    // C:\Media\Product, which is then passed through GetCurrentMediaPath.
                    if (xmlRead.IsStartElement() && xmlRead.Name.ToLower(CultureInfo.InvariantCulture) == "media")
                    {
                        productDirectory = GetCurrentMediaPath(Directory.GetParent(xmlRead["path"]).FullName);
                        if (Directory.Exists(productDirectory))
                        {
                            // The first media element that exists ends the search. One that does
                            // not exist throws at once, and later media elements are not tried.
                            break;
                        }
                        throw new SystemCorruptedException("system.xml contains an invalid path: " + productDirectory);
                    }
                }
            }

            // Returns an empty string when system.xml has no media element.
            return productDirectory;
        }

        /// <summary>
        /// Turns forward slashes into backslashes, then looks for the folder pattern below,
        /// ignoring case. The rewritten path is returned only if that folder exists; otherwise
        /// mediaDir comes back unchanged, including any forward slashes.
        /// </summary>
        internal static string GetCurrentMediaPath(string mediaDir)
        {
            string mediaDirNew = mediaDir.Replace("/", "\\");
            // A regular expression in which \\ matches one literal backslash. Example:
            // C:\Apps\DRAVEVIO Industrial IT\Robotics IT\Media becomes C:\Apps\DRAVEVIO\Media.
            string pattern = @"DRAVEVIO Industrial IT\\Robotics IT";
            string replacement = "DRAVEVIO";
            Match match = Regex.Match(mediaDirNew, pattern, RegexOptions.IgnoreCase);
            if (match.Success)
            {
                mediaDirNew = Regex.Replace(mediaDirNew, pattern, replacement, RegexOptions.IgnoreCase);
                if (Directory.Exists(mediaDirNew)) // use the replaced path only if it exists
                {
                    mediaDir = mediaDirNew;     
                }
            }
            return mediaDir;
        }

        private string GetProductPathFromProductXml(string controllerName, string controllerPath)
        {
            // The PRODUCTS folder and its product.xml must both exist, or the system is reported
            // as corrupted.
            if (!(Directory.Exists(Path.Combine(controllerPath, controllerName, productDirName))))
            {
                throw new SystemCorruptedException("products folder does not exist");
            }
            string productConfigFilePath = Path.Combine(controllerPath, controllerName, productDirName, "product.xml");
            
            if (!File.Exists(productConfigFilePath))
            {
                throw new SystemCorruptedException("product.xml does not exist");
            }

            string productDirectory = "";

            using (XmlReader xmlRead = XmlReader.Create(productConfigFilePath))
            {
                while (xmlRead.Read())
                {
                    // Every product element is read with no break, so the Path attribute of the
                    // last one wins. The attribute lookup is case-sensitive.
                    if (xmlRead.IsStartElement() && xmlRead.Name.ToLower(CultureInfo.InvariantCulture) == "product")
                    {
                        productDirectory = xmlRead["Path"];
                    }
                }
            }
            // A missing attribute leaves null, and a null or non-existent folder both fail this
            // check.
            if (!(Directory.Exists(productDirectory)))
            {
                throw new SystemCorruptedException("product.xml is corrupted");
            }
            return productDirectory;
        }

        /// <summary>
        /// Find all controllers present in the given path.
        /// </summary>
        /// <param name="controllerPath">Controller path</param>
        /// <returns></returns>
        public IEnumerable<ControllerId> FindVirtualControllers(string controllerPath)
        {
            progressInfo.Percent = 0;
            progressInfo.TaskName = "No Task";
            progressInfo.ProgressStatus = ProgressStatus.NoStatus;
            // Check for valid Controller Location
            if (!Directory.Exists(controllerPath))
            {
                throw new InvalidControllerPathException(controllerPath);
            }

            // Looks only at the immediate subfolders of controllerPath.
            string[] directories = System.IO.Directory.GetDirectories(controllerPath);
            List<ControllerId> vcControllers = new List<ControllerId>();
            foreach (string dir in directories)
            {
                // A subfolder counts as a virtual controller only when it holds both an internal
                // and a HOME folder.
                if (Directory.Exists(Path.Combine(dir, internalDir)) && Directory.Exists(Path.Combine(dir, homeDirName)))
                {
                    ControllerId cInstallation = new ControllerId();
                    // The name is the folder name. The Uri is the folder path as returned above,
                    // the same key form that Connect and Connect2 use in VCHolder.
                    cInstallation.Name = new DirectoryInfo(dir).Name;
                    cInstallation.CtrlType = ControllerType.VC;
                    cInstallation.Uri = dir;
                    vcControllers.Add(cInstallation);
                }
            }
            // Returns an empty list when no subfolder qualifies.
            return vcControllers;
        }
    }
}
