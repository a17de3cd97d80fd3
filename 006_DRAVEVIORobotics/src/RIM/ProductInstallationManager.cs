/*
 * Installs and uninstalls products on a robot controller or on a virtual controller host, routing
 * every call to one of two provider objects chosen once in the constructor. A real or simulated
 * controller (RC, RCSimulation) uses the controller's own provider and keeps its database under
 * the local application data folder; any other platform is treated as VC and gets a
 * HostDataProvider bound to the product folder. Callers set the package path with
 * PrepareInstallation, call Install, and can poll progress meanwhile. Install and
 * PollOnInstallationProgress share progressStatus, which lets a finished install be reported as
 * 100. Provider failures are rethrown as InternalSystemException carrying only the message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;

namespace DRAVEVIO.Robotics.RIM
{
    public class ProductInstallationManager
    {
        /// <summary>
        /// Product folder of the controller or the folder given to the path constructor; the VC
        /// provider is created on it.
        /// </summary>
        private String path;
        /// <summary>
        /// Per-user folder for RC platforms, otherwise the same folder as path; it is created if
        /// missing.
        /// </summary>
        private String databasePath;
        /// <summary>
        /// Set only for VC; null on RC platforms.
        /// </summary>
        private HostDataProvider vcontrollerProvider;
        /// <summary>
        /// Set only for RC and RCSimulation, taken from the RobotController the manager was built
        /// with.
        /// </summary>
        private ControllerProvider rcontrollerProvider;
        private RobotController robotController;
        private PlatformType platFormType;
        /// <summary>
        /// 100 once Install has finished its work, otherwise 0; PollOnInstallationProgress reads it
        /// to override the provider's last reported step.
        /// </summary>
        private int progressStatus;
        /// <summary>
        /// Chooses the provider in PollOnInstallationProgress; true exactly when platFormType is RC
        /// or RCSimulation.
        /// </summary>
        private bool isRCplatForm;
        /// <summary>
        /// Name of the system whose products are listed, installed and uninstalled; the constructor
        /// with a systemName argument replaces this default.
        /// </summary>
        private string systemName = "controller";
        /// <summary>
        /// On RC platforms the controller must be a RobotController, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public ProductInstallationManager(IController controller)
        {

            path = controller.ProductPath;
            string specialfolderpath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (controller.ControllerPlatformType.Equals(PlatformType.RCSimulation) || controller.ControllerPlatformType.Equals(PlatformType.RC))
            {
                databasePath = Path.Combine(specialfolderpath, "DRAVEVIO", "RobInstallManager");
            }
            else
            {
                databasePath = controller.ProductPath;
            }

            if (!Directory.Exists(databasePath))

            {
                Directory.CreateDirectory(databasePath);

            }
            if (controller.ControllerPlatformType.Equals(PlatformType.RCSimulation) || controller.ControllerPlatformType.Equals(PlatformType.RC))
            {
                isRCplatForm = true;
                robotController = (RobotController)controller;
                platFormType = controller.ControllerPlatformType;
                rcontrollerProvider = robotController.ctrlProvider;
            }
            else
            {
                platFormType = PlatformType.VC;
                vcontrollerProvider = new HostDataProvider();
                try
                {
                    // The product folder is passed as both of the first two arguments, and the
                    // database folder is passed as the third; any failure surfaces as
                    // InternalSystemException.
                    vcontrollerProvider.CreateInstance(path, path, databasePath);
                }
                catch (Exception ex)
                {
                    throw new InternalSystemException(ex.Message);
                }
            }
        }
        /// <summary>
        /// Same setup as the first constructor, but products are handled under the given system
        /// name instead of the default.
        /// </summary>
        public ProductInstallationManager(IController controller, string systemName)
        {

            path = controller.ProductPath;
            string specialfolderpath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (controller.ControllerPlatformType.Equals(PlatformType.RCSimulation) || controller.ControllerPlatformType.Equals(PlatformType.RC))
            {
                databasePath = Path.Combine(specialfolderpath, "DRAVEVIO", "RobInstallManager");
            }
            else
            {
                databasePath = controller.ProductPath;
            }

            if (!Directory.Exists(databasePath))

            {
                Directory.CreateDirectory(databasePath);

            }
            this.systemName = systemName;
            if (controller.ControllerPlatformType.Equals(PlatformType.RCSimulation) || controller.ControllerPlatformType.Equals(PlatformType.RC))
            {
                isRCplatForm = true;
                robotController = (RobotController)controller;
                platFormType= controller.ControllerPlatformType;
                rcontrollerProvider = robotController.ctrlProvider;
            }
            else
            {
                platFormType = PlatformType.VC;
                vcontrollerProvider = new HostDataProvider();
                try
                {
                    vcontrollerProvider.CreateInstance(path, path, databasePath);
                }
                catch (Exception ex)
                {
                    throw new InternalSystemException(ex.Message);
                }
            }
        }

       
        
        /// <summary>
        /// Builds a VC-only manager on an existing folder, which serves as both the product and
        /// database path; a missing folder raises ArgumentException before any provider is created.
        /// </summary>
        public ProductInstallationManager(string locationToInstallOrUninstall)
        {
            if (!Directory.Exists(locationToInstallOrUninstall))
            {
                throw new ArgumentException("Given locationToInstallOrUninstall does not exist:" + Environment.NewLine + locationToInstallOrUninstall);
            }
            platFormType = PlatformType.VC;
            vcontrollerProvider = new HostDataProvider();
            path = locationToInstallOrUninstall;
            databasePath = locationToInstallOrUninstall;

            if (!Directory.Exists(databasePath))

            {
                Directory.CreateDirectory(databasePath);

            }
            try
            {
                vcontrollerProvider.CreateInstance(path, path, databasePath);
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(ex.Message);
            }
        }


        /// <summary>
        /// Needs installContext.ProductPackagesPath set first, as PrepareInstallation does, since
        /// validation and the license lookup read it. Every exception, including the manifest error
        /// thrown below, reaches the caller as InternalSystemException.
        /// </summary>
        public RestartMode Install(InstallProductContext installContext)
        {
            RestartMode restartMode;
            // A manager installs one product after another, so the last one's 100 is cleared.
            progressStatus = 0;
            try
            {
                string licensePath = null;
                if (platFormType.Equals(PlatformType.RCSimulation) || platFormType.Equals(PlatformType.RC))
                {
                    var installedProducts = new List<ProductInformation>();
                    // An unknown system name leaves the list empty, so the duplicate check is
                    // skipped and nothing is deleted afterwards.
                    if (rcontrollerProvider.GetSystemList().Contains(systemName))
                    {
                        installedProducts = rcontrollerProvider.GetInstalledProducts(systemName);

                    }
                    foreach (ProductInformation info in installedProducts)
                    {
                        VersionComparer versionCheck = new VersionComparer(info.ProductIdentity.Version, installContext.ProductIdentity.Version);
                        // Names match case-insensitively and versions through VersionComparer; a
                        // product already installed in that exact version returns early without
                        // installing, leaving progressStatus at 0.
                        if (info.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == installContext.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) && versionCheck.VersionEquality)
                        {
                            return RestartMode.NotRequired;
                        }
                    }
                    ProductDistributionValidator.ValidateProductDistribution(installContext.ProductPackagesPath);

                    rcontrollerProvider.InstallProduct(installContext,systemName);
                    if (installContext.ProductInstallType != ProductType.BootServer)
                    {
                        // Boot server products skip the manifest update and ask for an XStart
                        // restart instead.
                        rcontrollerProvider.UpdateProductManifest(installContext, systemName);
                    }
                    // The list was read before InstallProduct, so these are the products present
                    // before this install; their payload folders are removed after the new product
                    // is in place.
                    foreach (ProductInformation info in installedProducts)
                    {
                        if (Directory.Exists(info.ProductPayloadPath))
                        { Directory.Delete(info.ProductPayloadPath, true); }

                    }
                    
                    progressStatus = 100;
                    restartMode = (installContext.ProductInstallType == ProductType.BootServer) ? RestartMode.XStart : RestartMode.NotRequired;
                }
                else
                {
                    // Unlike the RC branch, the system list is not checked first.
                    List<ProductInformation> installedProducts = vcontrollerProvider.GetInstalledProducts(systemName);
                    foreach (ProductInformation info in installedProducts)
                    {
                        VersionComparer versionCheck = new VersionComparer(info.ProductIdentity.Version, installContext.ProductIdentity.Version);
                        if (info.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == installContext.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) && versionCheck.VersionEquality)
                        {
                            return RestartMode.NotRequired;
                        }
                    }
                    ProductDistributionValidator.ValidateProductDistribution(installContext.ProductPackagesPath);
                    // A VC install needs at least one package from the manifest; a null
                    // ProductPackages makes Count() throw, which is also wrapped below.
                    if (installContext.ProductPackages.Count() == 0)
                    {
                        throw new OptionManager.InvalidProductManifestException(installContext.ProductIdentity.Name + "_" + installContext.ProductIdentity.Version + " product does not any rpk files for VC platform");
                    }

                    //Licensing check 
                    DirectoryInfo dirInfo = new DirectoryInfo(installContext.ProductPackagesPath);
                    // Only the first .rlf file in the package folder is considered.
                    var fileInfo = dirInfo.GetFiles(("*" + ".rlf"));
                    if (fileInfo.Count() != 0)
                    {
                        licensePath = fileInfo.FirstOrDefault().FullName;
                        LicenseInformation info = new LicenseInformation(licensePath);
                        // A license is applied on VC only when its serial number is "virtual_use"
                        // in any letter case; any other license file is ignored.
                        if (info.SerialNumber.ToLower(CultureInfo.InvariantCulture) != "virtual_use")
                        {
                            licensePath = null;
                        }
                    }


                    vcontrollerProvider.InstallProduct(installContext,systemName);
                    vcontrollerProvider.UpdateProductManifest(installContext, systemName);
                    if (licensePath != null)
                    {
                        // Runs after the product and its manifest are in place.
                        vcontrollerProvider.UpdateVirtualLicense(installContext, licensePath);
                    }

                    progressStatus = 100;                    
                    restartMode = RestartMode.NotRequired;
                }
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(ex.Message);
            }

            return restartMode;
        }

        /// <summary>
        /// Only records the package folder on the context; it must be called before Install.
        /// </summary>
        public void PrepareInstallation(InstallProductContext installContext, String packagePath)
        {
            installContext.ProductPackagesPath = packagePath;
        }

        /// <summary>
        /// Returns the provider's own step, except that a final step seen after Install has
        /// finished is raised to 100. For example, on RC a provider value of 70 with progressStatus
        /// 100 returns 100, while 70 during an install, when progressStatus is still 0, is returned
        /// as 70.
        /// </summary>
        public int PollOnInstallationProgress()
        {
            int progress = 0;
            if (isRCplatForm)
            {
                progress = rcontrollerProvider.GetInstallationStatus();
                if (progress == 70 && progressStatus == 100)
                {
                    return progressStatus;
                }
                else
                {
                    return progress;
                }
            }
            else
            {
                progress = vcontrollerProvider.GetInstallationStatus();
                // The VC provider's last step is 95 instead of 70.
                if (progress == 95 && progressStatus == 100)
                {
                    return progressStatus;
                }
                else
                {
                    return progress;
                }
            }
        }

        /// <summary>
        /// Returns the provider's result, false if neither platform branch ran; failures become
        /// InternalSystemException.
        /// </summary>
        public bool Uninstall(ProductId product)
        {
            bool uninstallStatus = false;
            try
            {
                if (platFormType.Equals(PlatformType.VC))
                {
                    uninstallStatus = vcontrollerProvider.UnInstallProduct(product, systemName);
                }
                else if (platFormType.Equals(PlatformType.RCSimulation) || platFormType.Equals(PlatformType.RC))
                {
                    // On RC a product still in use is unlinked from the system before it is
                    // uninstalled.
                    if (rcontrollerProvider.IsProductInUse(product, systemName))
                    {
                        rcontrollerProvider.UnlinkProduct(systemName, product);
                    }
                    uninstallStatus = rcontrollerProvider.UnInstallProduct(product, systemName);
                }
                return uninstallStatus;
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(ex.Message);
            }
        }


        /// <summary>
        /// Builds an install context from an installed product's information; ProductPackagesPath
        /// is left for PrepareInstallation to fill.
        /// </summary>
        public InstallProductContext GetInstallProductContext(ProductInformation prodInstallInfo)
        {
            return new InstallProductContext
            {
                ProductIdentity = prodInstallInfo.ProductIdentity,
                ProductInstallType = prodInstallInfo.ProductType,
                ProductManifestFilePath = prodInstallInfo.ProductManifestFilePath,
                ProductPackages = GetProductPackages(prodInstallInfo.ProductManifestStream) as ICollection<string>,
            };
        }

        private IEnumerable<string> GetProductPackages(MemoryStream ProductManifest)
        {
            try
            {
                // platFormType is converted to OptionManager.Platform by its numeric value, so the
                // packages returned are those the manifest lists for that value. Parse errors
                // become ProductSettingsException.
                return OptionManager.MediaInformation.GetMediaInformation(ProductManifest).GetPackages((OptionManager.Platform)platFormType);
            }
            catch (Exception ex)
            {
                throw new ProductSettingsException(ex.Message);
            }

        }

        
    }
   
}
