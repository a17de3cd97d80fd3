using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using SoldeVex;
using IronPython.Runtime;
using LicenseManager;
using MS=Microsoft;
using OptionManager;
using System.Globalization;
namespace DRAVEVIO.Robotics.RIM
{
	/// <summary>
	/// RobotController is the API implementation for Robot Controller that inherits the IController interface and exposes the supported APIs for Robot Controller
	/// </summary>
	internal class RobotController : IController, IController2
	{
		public string ProductPath { get; set; }

		public string ControllerName { get; internal set; }

		public ControllerId ControllerId { get; set; }

		internal ProgressInformation progressInfo { get; set; }

		private void InternalConnect(ControllerEndpoint ctrlEndPoint, LogOnCredential logOnCredential)
		{
			try
			{
				// Progress starts fresh on every connection, with the controller's address as the
				// module name until an operation sets its own.
				this.progressInfo = new ProgressInformation();
				this.oneProductMaximumLimit = 0;
				this.progressInfo.Percent = 0;
				this.progressInfo.TaskName = "No Task";
				this.progressInfo.ProgressStatus = ProgressStatus.NoStatus;
				this.progressInfo.ModuleName = ctrlEndPoint.IPAddress.ToString();
				this.ctrlProvider = new ControllerProvider();
				this.ctrlProvider.Connect(ctrlEndPoint.IPAddress, logOnCredential.UserName, logOnCredential.Password);
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(this.CollectInnerExceptionMessage(ex));
			}
		}

		/// <summary>
		/// Constructor for RobotController. Establishes a connection to the controller.
		/// </summary>
		/// <param name="controllerConnectionInfo">An instance of <see cref="T:DRAVEVIO.Robotics.RIM.ControllerEndpoint" /> representing the IP Address of the controller</param>
		/// <param name="logOnCredential">An instance of <see cref="T:DRAVEVIO.Robotics.RIM.LogOnCredential" /> representing the authenticated credential to connect to controller</param>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.ControllerNotReachableException">Thrown when the controller is not reachable.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.ControllerConnectionFailedException">Thrown when an error occurs while establishing a connection to the controller. </exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InvalidLogOnCredentialException">Thrown when an error occurs while establishing a connection to the controller due to invalid credential. </exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InternalSystemException">Thrown when an error occurs while establishing a connection to the controller due to internal exception. </exception>
		public RobotController(ControllerEndpoint controllerConnectionInfo, LogOnCredential logOnCredential)
		{
			// Any connection failure, including those already wrapped by InternalConnect, surfaces
			// as InternalSystemException.
			try
			{
				this.InternalConnect(controllerConnectionInfo, logOnCredential);
				this.ControllerPlatformType = PlatformType.RC;
				this.ProductPath = null;
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(this.CollectInnerExceptionMessage(ex));
			}
		}


		/// <summary>
		/// Method to select the system to be activated
		/// </summary>
		/// <param name="name">This parameter indicates the name of the system to be selected for activation after reboot</param>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemActivationFailedException">thrown when an error occurs while selecting the system for activation after reboot.</exception>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		[Obsolete("ActivateSystem is deprecated, please use ActivateSystem2 instead.")]
		public RestartMode ActivateSystem(string name)
		{
			try
			{
				ControllerSystem systemInformation = this.GetSystemInformation(name);
				SettingsManager settingsManager = new SettingsManager("");
				settingsManager.AddLicense(systemInformation.GetLicenses());
				settingsManager.AddProduct(systemInformation.GetProducts());
				// The selected features are pushed onto a stack in order, so DependencySelection
				// receives them last-first.
				Stack<Feature> stack = new Stack<Feature>();
				foreach (Feature feature in systemInformation.SelectedSettings.Features)
				{
					stack.Push(feature);
				}
				DependencySelection featureSelection = new DependencySelection(stack);
				settingsManager.SetFeature(featureSelection);
				systemInformation.SelectedSettings = settingsManager.GetSettings;
				// In the boot server, the activation path depends on the boot server version.
				// Outside it, it depends on the version of RobotWare in the active system. At or
				// below the lower threshold, no settings are written, yet Restart is still
				// returned.
				if (this.ctrlProvider.IsInBootserver())
				{
					string bootServerVersion = this.ctrlProvider.GetBootServerVersion();
					if (bootServerVersion != null && VersionComparer.Compare(bootServerVersion, "6.02") > 0)
					{
						// The last argument, isSystemActivation, is true only above the higher
						// threshold. Otherwise UpdateSettings treats the call as a plain settings
						// change and may select the system itself.
						if (VersionComparer.Compare(bootServerVersion, "6.03.0127") > 0)
						{
							this.UpdateSettings(systemInformation.SelectedSettings, systemInformation.Information.Name,false,true);
						}
						else
						{
							this.UpdateSettings(systemInformation.SelectedSettings, systemInformation.Information.Name, false, false);
						}
					}
				}
				else
				{
					// Each RobotWare entry above the lower threshold triggers its own settings
					// update.
					foreach (ProductInformation productInformation in this.ctrlProvider.GetInstalledProducts(this.ctrlProvider.GetActiveSystem()))
					{
						if (productInformation.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware" && VersionComparer.Compare(productInformation.ProductIdentity.Version, "6.02") > 0)
						{
							if (VersionComparer.Compare(productInformation.ProductIdentity.Version, "6.03.0127") > 0)
							{
								this.UpdateSettings(systemInformation.SelectedSettings, systemInformation.Information.Name, false, true);
							}
							else
							{
								this.UpdateSettings(systemInformation.SelectedSettings, systemInformation.Information.Name, false, false);
							}
						}
					}
				}
				return RestartMode.Restart;
			}
			catch (Exception ex)
			{
				throw new SystemActivationFailedException(this.CollectInnerExceptionMessage(ex));
			}
		}

		/// <summary>
		/// Method to select the system to be activated
		/// </summary>
		/// <param name="name">This parameter indicates the name of the system to be selected for activation after reboot</param>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemActivationFailedException">thrown when an error occurs while selecting the system for activation after reboot.</exception>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		public RestartMode ActivateSystem2(string name)
		{
			SettingsManager settingsManager = new SettingsManager("");
			ControllerSystem2 systemInformation = this.GetSystemInformation2(name);
			settingsManager.AddLicense(systemInformation.GetLicenses());
			settingsManager.AddProduct(systemInformation.GetProducts());
			// Options are replayed into a fresh SettingsManager so the settings it produces pass
			// the "generated by SettingsManager" check. An option it rejects is copied into a
			// SystemOption with only its non-null fields and set again.
			foreach (Option option in systemInformation.SelectedSettings2.Options)
			{
				try
				{
					settingsManager.RawSetOption(option);
				}
				catch (ProductSettingsException)
				{
					SystemOption systemOption = new SystemOption();
					if (option.OptionID != null)
					{
						systemOption.OptionID = option.OptionID;
					}
					if (option.OptionDisplayName != null)
					{
						systemOption.OptionDisplayName = option.OptionDisplayName;
					}
					if (option.Path != null)
					{
						systemOption.Path = option.Path;
					}
					settingsManager.RawSetOption(systemOption);
				}
			}
			try
			{
				systemInformation.SelectedSettings2 = settingsManager.GetSettings2;
				this.UpdateSettings(systemInformation.SelectedSettings2, systemInformation.Information.Name, false, true);
				return RestartMode.Restart;
			}
			catch (Exception ex)
			{
				throw new SystemActivationFailedException(this.CollectInnerExceptionMessage(ex));
			}
		}

		/// <summary>
		/// Method to rename the selected controller system.
		/// </summary>
		/// <remarks>This API will rename both in active and non-active system</remarks>
		/// <param name="newName">This parameter indicates the name of the new system to be renamed</param>
		/// <param name="oldName">Name of the system to be renamed</param>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InvalidSystemNameException">Thrown when the new name is not valid instead of maximum length of 15
		/// special characters other than _ and space is used</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemRenameProcessFailed">Thrown when the renaming failed during cut paste it might corrupted</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemRenameFailedException">thrown when an error occurs while renaming the system on the controller.</exception>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		public RestartMode RenameSystem(string newName, string oldName)
		{
			try
			{
				if (!RobInstallManagerUtility.IsValidSystemName(newName))
				{
					throw new InvalidSystemNameException("new system name is not as per our naming standard");
				}
				// Despite the remark above, only the active system can be renamed. The name is
				// validated before the controller is asked anything.
				if (this.ctrlProvider.GetActiveSystem() != oldName)
				{
					throw new InvalidOperationException("Only active or running system can be renamed");
				}
				// A false result means the controller may have been left mid-rename, so it gets
				// its own exception, distinct from a failed call.
				if (!this.ctrlProvider.RenameSystem(newName, oldName))
				{
					throw new SystemRenameProcessFailed("Renaming process failed and system might corrupted, create a New system from Backup");
				}
			}
			catch (InvalidSystemNameException)
			{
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
				throw new SystemRenameFailedException(this.CollectInnerExceptionMessage(ex));
			}
			// Reached only after a successful rename.
			return RestartMode.IStart;
		}

		/// <summary>
		/// Method to get the active system name.
		/// </summary>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemNotFoundException"></exception>
		/// <returns>This method returns active system name</returns>
		public string GetActiveSystem()
		{
			return this.ctrlProvider.GetActiveSystem();
		}

		/// <summary>
		/// Method to clean up local resources created by RIM.
		/// </summary>
		public void CleanUpResources()
		{
			// Deletes every folder the provider recorded for clean-up. Folders already gone are
			// skipped; the list itself is not cleared.
			for (int i = 0; i < this.ctrlProvider.cleanUpPaths.Count; i++)
			{
				string path = this.ctrlProvider.cleanUpPaths[i];
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
			}
		}

		/// <summary>
		/// Method to get the collection of system names installed on controller.
		/// </summary>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemNotFoundException"></exception>
		/// <returns>This method returns a list of system names installed on controller</returns>
		public IEnumerable<string> GetSystemNames()
		{
			return this.ctrlProvider.GetSystemList();
		}

		/// <summary>
		/// Method to get the clone of the controller system installed on the controller.
		/// </summary>
		/// <param name="sysName">Name of the system to get the configuration</param>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemNotFoundException">Thrown when system does not exist on controller</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SettingsNotFoundException">Thrown when system does not have any settings to read</exception>
		/// <returns>This method returns an instance of <see cref="T:DRAVEVIO.Robotics.RIM.ControllerSystem" /> which represents the clone of the system on the controller</returns>
		[Obsolete("GetSystemInformation is deprecated, please use GetSystemInformation2 instead.")]
		public ControllerSystem GetSystemInformation(string sysName)
		{
			ControllerSystem controllerSystem = null;
			// A null result means the system is not on the controller.
			SystemInfo systemInformation = this.ctrlProvider.GetSystemInformation(sysName);
			if (systemInformation == null)
			{
				throw new SystemNotFoundException("System not exist in controller");
			}
			controllerSystem = new ControllerSystem(systemInformation);
			controllerSystem.SelectedSettings = this.GetSystemSettings(controllerSystem.Information.Name);
			if (controllerSystem.SelectedSettings == null)
			{
				throw new SettingsNotFoundException(sysName + " system settings not available");
			}
			using (IEnumerator<LicenseInformation> enumerator = this.ctrlProvider.GetSystemLicenses(systemInformation.Name).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					LicenseInformation lic = enumerator.Current;
					controllerSystem.AddLicense(lic);
				}
			}
			// The order of products in the stored settings becomes each installed product's
			// InstallationSequence. Installed products absent from the settings get null.
			List<string> activeProductIdList = new List<string>();
			foreach (ProductInformation productInformation in controllerSystem.SelectedSettings.Products)
			{
				activeProductIdList.Add(productInformation.Id);
			}
			using (List<ProductInformation>.Enumerator enumerator = this.ctrlProvider.GetInstalledProducts(systemInformation.Name).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ProductInformation product = enumerator.Current;
					if (activeProductIdList.Contains(product.Id))
					{
						// The index is that of the settings id equal to this product's id.
						product.InstallationSequence = new int?(activeProductIdList.FindIndex((string id) => id == product.Id));
					}
					else
					{
						product.InstallationSequence = null;
					}
					controllerSystem.AddProduct(product);
				}
			}
			return controllerSystem;
		}

        /// <summary>
        /// Validates the settings for the specified controller system.
        /// </summary>
        /// <param name="sysName">The system name.</param>
        /// <returns>The system status where validation has passed or SystemStatus with 
        /// appropriate description in case of validation failure.</returns>
        /// <exception cref="NotImplementedException">This API is not supported for RC.</exception>
        public IEnumerable<SystemStatus> ValidateControllerSystem(string sysName)
        {
			throw new NotImplementedException("This API is not yet supported for RC");
        }

		/// <summary>
		/// Method to create a system on the controller
		/// </summary>
		/// <remarks>
		/// Use GetProgress api to get the status of the progress of the API
		/// Note :
		/// RC Default sub system products should be selected when user select the Add-in product
		/// option paths should be modified as per the new location in restart
		/// each option should have an unique latest option path from its relative parent node
		/// then only its features will be selected
		/// </remarks>
		/// <param name="cSys">ControllerSystem object that represents given system configuration for system to be created on the controller.</param>
		/// <exception cref="T:System.ArgumentException">thrown when ControllerSystem object is null.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemCreationFailedException">thrown when an error while creating the system on the controller.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InValidSystemInfoException">thrown when the system name or handle is not valid or empty.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SettingsNotFoundException">thrown when the system to be created does not have any settings (<see cref="P:DRAVEVIO.Robotics.RIM.ControllerSystem.SelectedSettings" />).</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.ProductNotFoundException">thrown when the system to be created does not have RobotWare product in <see cref="M:DRAVEVIO.Robotics.RIM.ControllerSystem.GetProducts" />.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemAlreadyExistException">thrown when the system with the same name already exist on controller.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InsufficientResourceException">thrown when the system to be created does not have enough memory to create the system.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.NonABBRWAddinPreparedOptionNotSelectedOrLicensedException">thrown when an non dravevio ad-in which depends on the dravevio robotware is not selected</exception>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		[Obsolete]
		public RestartMode CreateSystem(ControllerSystem cSys)
		{
			// Validation and the boot server checks run in this first block before anything is
			// written to the controller. A failure here is reported without deleting a system,
			// because none exists yet.
			try
			{
				if (cSys == null)
				{
					throw new ArgumentException("Given ControllerSystem object is null");
				}
				if (string.IsNullOrEmpty(cSys.Information.Name))
				{
					throw new InValidSystemInfoException("system name is NullOrEmpty");
				}
				if (string.IsNullOrEmpty(cSys.Information.Description))
				{
					cSys.Information.Description = "";
				}
				if (cSys.SelectedSettings == null)
				{
					throw new SettingsNotFoundException(cSys.Information.Name + " system does not have any settings");
				}
				if (!cSys.SelectedSettings.isSettingsGeneratedBySettingsManager)
				{
					throw new SettingsNotFoundException(cSys.Information.Name + " system does not have any settings which is GeneratedBySettingsManager");
				}
				if (cSys.GetProducts().Count<ProductInformation>() == 0)
				{
					throw new ProductNotFoundException(cSys.Information.Name + " system does not have any products");
				}
				if (this.GetSystemNames().Contains(cSys.Information.Name))
				{
					throw new SystemAlreadyExistException(cSys.Information.Name + " system already exists");
				}
				foreach (LicenseInformation licenseInformation in cSys.GetLicenses())
				{
					if (licenseInformation.SerialNumber == "VIRTUAL_USE")
					{
						throw new InvalidLicenseException("VIRTUAL_USE is not allowed for RC and RC Simulation");
					}
				}
				string information;
				if (!RobInstallManagerUtility.IsNonDravevioAddinInstallable(cSys, out information))
				{
					throw new NonABBRWAddinPreparedOptionNotSelectedOrLicensedException(information);
				}
				this.prodmanager = new ProductInstallationManager(this, cSys.Information.Name);
				ProductInformation robotWare = null;
				foreach (ProductInformation product in cSys.GetProducts())
				{
					if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware")
					{
						robotWare = product;
						break;
					}
				}
				if (robotWare == null)
				{
					throw new ProductNotFoundException(cSys.Information.Name + " system does not have RobotWare product");
				}
				// If the controller must first switch to the boot server, XStart is returned
				// before the system is created. The caller is expected to restart and call again.
				if (this.SwitchToBootServer(robotWare))
				{
					return RestartMode.XStart;
				}
				// Throws BootServerUpgradationRequiredException when the running boot server is
				// older than RobotWare's minimum. The catch below turns that into an XStart result
				// with a matching progress status instead of an error.
				this.BootServerUpgradationRequired(robotWare);
			}
			catch (NonABBRWAddinPreparedOptionNotSelectedOrLicensedException)
			{
				throw;
			}
			catch (BootServerUpgradationRequiredException)
			{
				this.currentProgress = 85;
				this.oneProductMaximumLimit = 0;
				this.progressInfo.Percent = 0;
				this.progressInfo.TaskName = "BootServer Upgradation is Required for system " + cSys.Information.Name;
				this.progressInfo.ProgressStatus = ProgressStatus.BootServerUpgradationRequired;
				this.progressInfo.ModuleName = cSys.Information.Name;
				return RestartMode.XStart;
			}
			catch (Exception ex)
			{
				// A null system is reported as the documented ArgumentException.
				if (cSys == null)
				{
					throw;
				}
				this.currentProgress = 85;
				this.oneProductMaximumLimit = 0;
				this.progressInfo.Percent = 0;
				this.progressInfo.TaskName = "System " + cSys.Information.Name + " creation failed due to " + ex.Message;
				this.progressInfo.ProgressStatus = ProgressStatus.NoStatus;
				this.progressInfo.ModuleName = cSys.Information.Name;
				string error = this.CollectInnerExceptionMessage(ex);
				throw new SystemCreationFailedException("system creation failed due to " + ex.Message + "\n" + error);
			}
			// From here on a system exists on the controller. Any failure deletes it before
			// rethrowing, so a half-built system is not left behind.
			try
			{
				this.progressInfo.Percent = 1;
				this.progressInfo.TaskName = "Creating System " + cSys.Information.Name + " infra structure";
				this.progressInfo.ProgressStatus = ProgressStatus.CreatingSystemInfrastructure;
				this.progressInfo.ModuleName = cSys.Information.Name;
				this.ctrlProvider.CreateSystem(cSys.Information.Name, cSys.Information.Description);
				if (cSys.GetProducts().Count<ProductInformation>() > 1)
				{
					// Each product gets an equal slice of the 80 points reserved for installs. For
					// 3 products that is 80 / 3 = 26, so the installs end at 78. The count is over
					// every product given, including a bootserver entry, which the loop below
					// skips.
					this.oneProductMaximumLimit = 80 / cSys.GetProducts().Count<ProductInformation>();
				}
				else
				{
					this.oneProductMaximumLimit = 80;
				}
				this.currentProgress = 0;
				// Products are installed in their declared sequence; the boot server product is
				// never installed by this loop. The share is added after each product so that
				// polling reports progress relative to the current slice.
				foreach (ProductInformation product in cSys.GetProductsInSequence())
				{
					if (!(product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver"))
					{
						this.productId = product.ProductIdentity;
						this.productVersionName = product.VersionName;
						this.InstallProduct(product, cSys.Information.Name);
						this.currentProgress += this.oneProductMaximumLimit;
					}
				}
				// Resets the base to 75 for the read-only phase and sets the share to 0, so
				// GetSystemProgress stops polling the installer.
				this.currentProgress = 75;
				this.oneProductMaximumLimit = 0;
				foreach (ProductInformation product in cSys.GetProductsInSequence())
				{
					if (!(product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver"))
					{
						this.progressInfo.TaskName = "Making " + product.ProductIdentity.Name + "read only";
						this.currentProgress += 5;
						this.progressInfo.ProgressStatus = ProgressStatus.UpdatingSettings;
						this.progressInfo.ModuleName = product.ProductIdentity.Name + " " + product.VersionName;
						// Each read-only step adds 5 from a base of 75. The displayed value is
						// capped at 99 so 100 is kept for the completed state. Example: 6 products
						// give 80..105, shown as 80..99.
						if (this.currentProgress < 100)
						{
							this.progressInfo.Percent = this.currentProgress;
						}
						else
						{
							this.progressInfo.Percent = 99;
						}
						this.ctrlProvider.MakeReadonly(cSys.Information.Name, product.ProductIdentity.Name, product.ProductIdentity.Version);
					}
				}
				List<string> licensePaths = new List<string>();
				this.progressInfo.Percent = 90;
				this.progressInfo.TaskName = "Installing required licenses for System " + cSys.Information.Name;
				this.progressInfo.ProgressStatus = ProgressStatus.InstallingLicense;
				this.progressInfo.ModuleName = cSys.Information.Name;
				foreach (LicenseInformation license in cSys.GetLicenses())
				{
					licensePaths.Add(license.Path);
				}
				this.ctrlProvider.InstallLicense(licensePaths, cSys.Information.Name);
				this.progressInfo.Percent = 99;
				this.progressInfo.TaskName = "Updating required settings for System " + cSys.Information.Name;
				this.progressInfo.ProgressStatus = ProgressStatus.UpdatingSettings;
				this.progressInfo.ModuleName = cSys.Information.Name;
				// Settings are written last, after every product and license is on the controller.
				// Passing isNewSystemCreation as true makes UpdateSettings select the system for
				// activation when the boot server allows it.
				RestartMode result = this.UpdateSettings(cSys.SelectedSettings, cSys.Information.Name, true, false);
				this.progressInfo.Percent = 100;
				this.progressInfo.TaskName = "System " + cSys.Information.Name + " is created successfully";
				this.progressInfo.ProgressStatus = ProgressStatus.Completed;
				this.progressInfo.ModuleName = cSys.Information.Name;
				return result;
			}
			catch (Exception ex)
			{
				this.currentProgress = 85;
				this.oneProductMaximumLimit = 0;
				this.progressInfo.Percent = 0;
				this.progressInfo.TaskName = "System " + cSys.Information.Name + " creation failed due to " + ex.Message;
				this.progressInfo.ProgressStatus = ProgressStatus.NoStatus;
				this.progressInfo.ModuleName = cSys.Information.Name;
				this.ctrlProvider.DeleteSystem(cSys.Information.Name);
				string error = this.CollectInnerExceptionMessage(ex);
				throw new SystemCreationFailedException("system creation failed due to " + ex.Message + "\n" + error);
			}
		}

		/// <summary>
		/// Method to get the progress information for the API implementation
		/// </summary>
		/// <remarks>This API will report 1% during the start of installation of product and 100% once the product installation completed</remarks>
		/// <param name="name">This parameter indicates the name of the system to get the progress.</param>
		/// <exception cref="T:System.ArgumentException">thrown when the system name is invalid or empty.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SettingsNotFoundException">thrown when the system does not have any settings</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InternalSystemException">thrown when an internal execution error is occurred in API.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InvalidLogOnCredentialException">thrown when an invalid credential is provided to connect to controller.</exception>
		/// <returns>This method returns an instance of <see cref="T:DRAVEVIO.Robotics.RIM.ProgressInformation" /></returns>
		public ProgressInformation GetSystemProgress(string name)
		{
			// Polls the installer only while a product install is in flight. A share of 0 marks
			// "not installing" and also keeps the divisor below from being 100 / 0.
			// currentProgress at or above 80 means the install phase is over. Otherwise the last
			// stored progressInfo is returned unchanged. The share is read once, as the install
			// methods zero it on their own thread.
			int oneProductShare = this.oneProductMaximumLimit;
			if (this.currentProgress < 80 && oneProductShare != 0 && this.prodmanager != null)
			{
				int currentInstallationProgress = this.prodmanager.PollOnInstallationProgress();
				// A raw 0 is reported as the shares already done, and at least 1 so the caller can
				// tell an install has started.
				if (currentInstallationProgress == 0)
				{
					this.progressInfo.Percent = Math.Max(this.currentProgress, 1);
				}
				else if (currentInstallationProgress == 100)
				{
					if (this.productId.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver")
					{
						this.progressInfo.Percent = 100;
					}
				}
				else
				{
					// Scales the installer's 0–100 value into this product's share of the bar.
					// With 4 products the share is 20, so the divisor is 100 / 20 = 5, and a raw
					// 50 becomes 10 on top of currentProgress. With a share of 90 (boot server
					// upgrade), 100 / 90 is 1, so the raw value passes through unchanged. Integer
					// division drops remainders.
					int productProgress = currentInstallationProgress / (100 / oneProductShare);
					this.progressInfo.Percent = this.currentProgress + productProgress;
				}
				// Task text is refreshed on every poll for any product other than the boot server.
				// The check is case-sensitive here, unlike the lower-cased checks elsewhere.
				if (this.productId != null && this.productId.Name != "BootServer")
				{
					this.progressInfo.TaskName = "Installing required product " + this.productId.Name + " " + this.productId.Version + " for System " + name;
					this.progressInfo.ProgressStatus = ProgressStatus.InstallingProduct;
					this.progressInfo.ModuleName = this.productId.Name + " " + this.productVersionName;
				}
			}
			return this.progressInfo;
		}

		/// <summary>
		/// Method that checks whether the existing BootServer product version is lesser than or equal to RobotWare's recommended version.
		/// </summary>
		/// <param name="robotWare">An instance of ProductInformation that represents RobotWare product</param>
		/// <returns>true, if the existing BootServer version is lesser than or equal to RobotWare's expected version; false otherwise.</returns>
		private bool SwitchToBootServer(ProductInformation robotWare)
		{
			// Already running the boot server means no switch is needed.
			if (this.ctrlProvider.IsInBootserver())
			{
				return false;
			}
			// If the boot server version cannot be read, no switch is requested.
			string bootServerVersion = this.ctrlProvider.GetBootServerVersion();
			if (bootServerVersion != null)
			{
				VersionComparer versionComparer = new VersionComparer(robotWare.ProductIdentity.Version, bootServerVersion);
				return versionComparer.VersionLessThanOrEqual;
			}
			return false;
		}

		/// <summary>
		/// Checks whether the version of the existing BootServer product is with the recommended version specified by RobotWare.
		/// </summary>
		/// <param name="robotWare">An instance of ProductInformation that represents RobotWare product</param>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.BootServerUpgradationRequiredException">Exception thrown when BootServer upgradation is required</exception>
		private void BootServerUpgradationRequired(ProductInformation robotWare)
		{
			ProductDependencyInformation bootServerDependency = null;
			// The last bootserver dependency listed on RobotWare is the one used. Without one, no
			// check is made.
			foreach (ProductDependencyInformation dependency in robotWare.ProductDependencyInfo)
			{
				if (dependency.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver")
				{
					bootServerDependency = dependency;
				}
			}
			if (bootServerDependency == null)
			{
				return;
			}
			string bootServerVersion = this.ctrlProvider.GetBootServerVersion();
			VersionComparer maxVersionComparer = new VersionComparer(bootServerVersion, bootServerDependency.MaxVersion);
			// A boot server at or above the allowed maximum is accepted here without further
			// checks.
			if (maxVersionComparer.VersionGreaterThanOrEqual)
			{
				return;
			}
			VersionComparer minVersionComparer = new VersionComparer(bootServerDependency.MinVersion, bootServerVersion);
			// An upgrade is required only when RobotWare's minimum is above the running version.
			// When minimum and maximum are equal, the message omits the maximum.
			if (minVersionComparer.VersionGreaterThan)
			{
				if (bootServerDependency.MinVersion.Trim() == bootServerDependency.MaxVersion.Trim())
				{
					throw new BootServerUpgradationRequiredException("Updating BootServer. Running BootServer :" + bootServerVersion + ", Expected Minimum BootServer version : " + bootServerDependency.MinVersion);
				}
				throw new BootServerUpgradationRequiredException("Updating BootServer. Running BootServer :" + bootServerVersion + ", Expected Minimum BootServer version : " + bootServerDependency.MinVersion + " , Compatible Maximum BootServer version : " + bootServerDependency.MaxVersion);
			}
		}

		/// <summary>
		/// Method to delete system from the controller
		/// </summary>
		/// <param name="cSys">ControllerSystem object that represents given system to be deleted on the controller.</param>
		/// <exception cref="T:System.ArgumentException">thrown when ControllerSystem object is null.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemDeletionFailedException">thrown when an error occurs while deleting the system from the controller.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.ActiveSystemException">thrown when the system to be deleted is active system on the controller.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InValidSystemInfoException">thrown when the system name or handle is not valid or empty.</exception>
		[Obsolete]
		public void DeleteSystem(ControllerSystem cSys)
		{
			if (cSys == null)
			{
				throw new ArgumentException("Given ControllerSystem object is null");
			}
			if (string.IsNullOrEmpty(cSys.Information.Name))
			{
				throw new InValidSystemInfoException("system name is NullOrEmpty");
			}
			// The active system cannot be deleted. Every other named system is passed to the
			// provider without checking whether it exists.
			if (this.GetActiveSystem() != cSys.Information.Name)
			{
				this.ctrlProvider.DeleteSystem(cSys.Information.Name);
				return;
			}
			throw new ActiveSystemException();
		}

		/// <summary>
		/// Method to modify an existing controller system
		/// </summary>
		/// <param name="cSys">An instance of <see cref="T:DRAVEVIO.Robotics.RIM.ControllerSystem" /> that represents modified system configuration to be applied on controller</param>
		/// <exception cref="T:System.ArgumentException"> This exception is thrown when a null instance of ControllerSystem is provided as input to the API</exception>
		/// <exception cref="T:System.InvalidOperationException">This exception is thrown when the system to be modified is not an active system on the controller.</exception>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		[Obsolete]
		public RestartMode ModifySystemAfterBSUpgrade(ControllerSystem cSys)
		{
			if (cSys == null)
			{
				throw new ArgumentException("Given ControllerSystem object is null");
			}
			if (string.IsNullOrEmpty(cSys.Information.Name))
			{
				throw new ArgumentException("system name is NullOrEmpty");
			}
			return this.ModifyRobotSystem(cSys);
		}

		/// <summary>
		/// Method to modify an existing controller system
		/// </summary>
		/// <remarks>
		/// Use GetProgress api to get the status of the progress of the API
		/// Note:
		///	RC Default sub system products should be selected when user select the Add-in product
		/// option paths should be modified as per the new location in restart
		/// each option should have an unique latest option path from its relative parent node
		/// then only its features will be selected
		/// </remarks>
		/// <param name="cSys">ControllerSystem object that represents given system configuration for system to be modied on the controller.</param>
		/// <exception cref="T:System.ArgumentException">thrown when ControllerSystem object is null.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemModificationFailedException">thrown when an error occurs while modifying the system on the controller.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InValidSystemInfoException">thrown when the system name or handle is not valid or empty.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SettingsNotFoundException">thrown when the system to be modified does not have any settings (<see cref="P:DRAVEVIO.Robotics.RIM.ControllerSystem.SelectedSettings" />).</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.ProductNotFoundException">thrown when the system to be modified does not have RobotWare product in <see cref="M:DRAVEVIO.Robotics.RIM.ControllerSystem.GetProducts" />.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InsufficientResourceException">thrown when the system to be modified does not have enough memory to modify the system.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemNotFoundException">Thrown when the system to modify does not exist on robot controller</exception>
		/// <exception cref="T:System.InvalidOperationException">thrown when the system to be modified is not an active system on the controller.</exception>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		[Obsolete]
		public RestartMode ModifySystem(ControllerSystem cSys)
		{
			if (cSys == null)
			{
				throw new ArgumentException("Given ControllerSystem object is null");
			}
			if (string.IsNullOrEmpty(cSys.Information.Name))
			{
				throw new ArgumentException("system name is NullOrEmpty");
			}
			if (this.ctrlProvider.GetActiveSystem() != cSys.Information.Name)
			{
				throw new InvalidOperationException("Only active or running system can be modified");
			}
			return this.ModifyRobotSystem(cSys);
		}

		[Obsolete]
		private RestartMode ModifyRobotSystem(ControllerSystem cSys)
		{
			// Every check here runs before any product, license or setting on the controller is
			// changed. Nothing is rolled back if a later step throws.
			try
			{
				if (string.IsNullOrEmpty(cSys.Information.Description))
				{
					cSys.Information.Description = "";
				}
				if (cSys.SelectedSettings == null)
				{
					throw new SettingsNotFoundException(cSys.Information.Name + " does not have any settings");
				}
				if (!cSys.SelectedSettings.isSettingsGeneratedBySettingsManager)
				{
					throw new SettingsNotFoundException(cSys.Information.Name + " does not have any settings which is GeneratedBySettingsManager");
				}
				if (!this.GetSystemNames().Contains(cSys.Information.Name))
				{
					throw new SystemNotFoundException(cSys.Information.Name + " system does not exist on robot controller");
				}
				foreach (LicenseInformation licenseInformation in cSys.GetLicenses())
				{
					if (licenseInformation.SerialNumber == "VIRTUAL_USE")
					{
						throw new InvalidLicenseException("VIRTUAL_USE is not allowed for RC and RC Simulation");
					}
				}
				string information;
				if (!RobInstallManagerUtility.IsNonDravevioAddinInstallable(cSys, out information))
				{
					throw new NonABBRWAddinPreparedOptionNotSelectedOrLicensedException(information);
				}
				// Products installed before the change. They decide what is new, what is replaced
				// and what may be removed, and their payload folders are deleted at the end.
				IEnumerable<ProductInformation> installedProducts = this.ctrlProvider.GetInstalledProducts(cSys.Information.Name);
				// Used only to find the RobotWare product that drives the boot server checks. The
				// install decisions below use cSys.GetProducts() directly.
				IEnumerable<ProductInformation> products = RobInstallManagerUtility.ResolveProductDependencies(cSys.GetProducts(), installedProducts);
				this.prodmanager = new ProductInstallationManager(this, cSys.Information.Name);
				ProductInformation robotWare = null;
				// The last product named robotware is the one checked, since the loop does not
				// stop at the first match.
				foreach (ProductInformation product in products)
				{
					if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware")
					{
						robotWare = product;
					}
				}
				// Without a RobotWare product in the resolved list, the boot server checks are
				// skipped entirely.
				if (robotWare != null)
				{
					if (this.SwitchToBootServer(robotWare))
					{
						return RestartMode.XStart;
					}
					this.BootServerUpgradationRequired(robotWare);
				}
				IEnumerable<ProductInformation> requestedProducts = cSys.GetProducts();
				List<ProductInformation> productsToInstall = new List<ProductInformation>();
				List<ProductInformation> replacedAddIns = new List<ProductInformation>();
				int installCount = 0;
				// A requested product that is not installed is queued for install, and its payload
				// folder must exist. A bootserver product is never queued. An installed add-in
				// flagged IsReplaced is queued for both uninstall and reinstall. Matching uses the
				// product type's own equality.
				foreach (ProductInformation product in requestedProducts)
				{
					if (!installedProducts.Contains(product))
					{
						if (!Directory.Exists(product.ProductPayloadPath))
						{
							throw new ProductNotFoundException(string.Concat(new string[]
							{
								"System ",
								cSys.Information.Name,
								" product ",
								product.ProductIdentity.Name,
								" payload path is invalid"
							}));
						}
						if (!(product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver"))
						{
							productsToInstall.Add(product);
							installCount++;
						}
					}
					else if (product.IsReplaced && product.ProductType == ProductType.AddIn)
					{
						replacedAddIns.Add(product);
						productsToInstall.Add(product);
						installCount++;
					}
				}
				// Replaced add-ins are removed before any install, so the reinstall below puts the
				// new version in place rather than next to the old one.
				foreach (ProductInformation addIn in replacedAddIns)
				{
					this.progressInfo.TaskName = "UnInstalling the " + addIn.ProductIdentity.Name + "_" + addIn.ProductIdentity.Version;
					this.progressInfo.ProgressStatus = ProgressStatus.UnInstallingProduct;
					this.progressInfo.ModuleName = addIn.ProductIdentity.Name + " " + addIn.VersionName;
					this.prodmanager.Uninstall(addIn.ProductIdentity);
				}
				// Reads RobotWare's version as it stands after the replaced add-ins are gone. If
				// none is found, robotWareVersion stays empty.
				List<ProductInformation> remainingProducts = this.ctrlProvider.GetInstalledProducts(cSys.Information.Name);
				string robotWareVersion = "";
				foreach (ProductInformation product in remainingProducts)
				{
					if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware")
					{
						robotWareVersion = product.ProductIdentity.Version;
						break;
					}
				}
				// Read-only flags are lifted only inside a version window. Outside the boot
				// server, the window is checked against the boot server version; inside it, it is
				// checked against the installed RobotWare version.
				if (!this.ctrlProvider.IsInBootserver())
				{
					string bootServerVersion = this.ctrlProvider.GetBootServerVersion();
					if (bootServerVersion != null && VersionComparer.Compare(bootServerVersion, "6.03") > 0 && VersionComparer.Compare(bootServerVersion, "6.04.0067") < 0)
					{
						this.ctrlProvider.RemoveReadOnly(cSys.Information.Name);
					}
				}
				else if (VersionComparer.Compare(robotWareVersion, "6.03") > 0 && VersionComparer.Compare(robotWareVersion, "6.04.0067") < 0)
				{
					this.ctrlProvider.RemoveReadOnly(cSys.Information.Name);
				}
				if (productsToInstall.Count<ProductInformation>() != 0)
				{
					// installCount equals productsToInstall.Count, and the Count check above guarantees it is at least
					// 1, so this division cannot be by zero. Example: 2 new products give 40 each.
					this.oneProductMaximumLimit = 80 / installCount;
					this.currentProgress = 0;
					this.progressInfo.ProgressStatus = ProgressStatus.InstallingProduct;
					foreach (ProductInformation product in productsToInstall)
					{
						this.productId = product.ProductIdentity;
						this.productVersionName = product.VersionName;
						this.InstallProduct(product, cSys.Information.Name);
						this.currentProgress += this.oneProductMaximumLimit;
					}
				}
				// The controller's licenses are copied to a local folder, read, and the folder is
				// then deleted. controllerLicenses is the controller's current license set.
				List<LicenseInformation> controllerLicenses = new List<LicenseInformation>();
				string licenseFiles = this.ctrlProvider.GetLicenseFiles(cSys.Information.Name);
				foreach (string path in Directory.GetFiles(licenseFiles, "*.rlf"))
				{
					LicenseInformation license = new LicenseInformation(path);
					controllerLicenses.Add(license);
				}
				Directory.Delete(licenseFiles, true);
				IEnumerable<LicenseInformation> licenses = cSys.GetLicenses();
				List<LicenseInformation> licensesToRemove = new List<LicenseInformation>();
				// Licenses are uninstalled only if they are marked for removal, are not also
				// requested, and are actually present on the controller. They are uninstalled by
				// file name.
				using (List<LicenseInformation>.Enumerator enumerator = cSys.removeLicensesList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						LicenseInformation license = enumerator.Current;
						if (!licenses.Contains(license))
						{
							licensesToRemove.Add(license);
						}
					}
				}
				using (List<LicenseInformation>.Enumerator enumerator = licensesToRemove.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						LicenseInformation license = enumerator.Current;
						if (controllerLicenses.Contains(license))
						{
							this.ctrlProvider.UnInstallLicense(Path.GetFileName(license.Path), cSys.Information.Name);
						}
					}
				}
				List<string> licensePathsToInstall = new List<string>();
				// Only requested licenses missing from the controller are installed. Each must
				// exist as a local file, or the whole modification fails before settings are
				// written.
				foreach (LicenseInformation license in licenses)
				{
					if (!controllerLicenses.Contains(license))
					{
						if (!File.Exists(license.Path))
						{
							throw new LicenseNotFoundException(string.Concat(new string[]
							{
								"System ",
								cSys.Information.Name,
								" license ",
								license.SerialNumber,
								" does not have valid path"
							}));
						}
						licensePathsToInstall.Add(license.Path);
					}
				}
				if (licensePathsToInstall.Count<string>() != 0)
				{
					this.currentProgress = 85;
					this.oneProductMaximumLimit = 0;
					this.progressInfo.Percent = 85;
					this.progressInfo.TaskName = "Installing required licenses for System " + cSys.Information.Name;
					this.progressInfo.ProgressStatus = ProgressStatus.InstallingLicense;
					this.progressInfo.ModuleName = cSys.Information.Name;
					this.ctrlProvider.InstallLicense(licensePathsToInstall, cSys.Information.Name);
				}
				this.progressInfo.Percent = 90;
				this.progressInfo.TaskName = "Updating required settings for System " + cSys.Information.Name;
				this.progressInfo.ProgressStatus = ProgressStatus.UpdatingSettings;
				this.progressInfo.ModuleName = cSys.Information.Name;
				// Settings are written after products and licenses are in place, and before
				// removed products are uninstalled.
				RestartMode result = this.UpdateSettings(cSys.SelectedSettings, cSys.Information.Name, false, false);
				IEnumerable<ProductInformation> removedProductsList = cSys.removeProductsList;
				List<ProductInformation> productsToRemove = new List<ProductInformation>();
				// A product marked for removal is dropped only if it is no longer requested.
				// Installation status is checked later in the loop below.
				foreach (ProductInformation product in removedProductsList)
				{
					if (!requestedProducts.Contains(product))
					{
						productsToRemove.Add(product);
					}
				}
				int uninstallStep = 0;
				// Removal follows the utility's uninstall order, and only products that were
				// installed before the change are touched.
				foreach (ProductInformation product in RobInstallManagerUtility.GetUnInstallationSequence(productsToRemove))
				{
					if (installedProducts.Contains(product))
					{
						// Each removed product moves the bar one point from 95: the first shows
						// 95, the second 96, and so on.
						this.progressInfo.Percent = 95 + uninstallStep;
						this.progressInfo.TaskName = string.Concat(new string[]
						{
							"UnInstalling required product ",
							product.ProductIdentity.Name,
							" ",
							product.ProductIdentity.Version,
							" for System ",
							cSys.Information.Name
						});
						this.progressInfo.ProgressStatus = ProgressStatus.UnInstallingProduct;
						this.progressInfo.ModuleName = product.ProductIdentity.Name + " " + product.VersionName;
						this.prodmanager.Uninstall(product.ProductIdentity);
						uninstallStep++;
						// Once the uninstall step reaches 99, uninstallStep is pinned to 4 so every later
						// product also shows 95 + 4 = 99 and the bar never passes 99 before
						// completion.
						if (this.progressInfo.Percent == 99)
						{
							uninstallStep = 4;
						}
					}
				}
				foreach (ProductInformation product in cSys.GetProductsInSequence())
				{
					if (!(product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver"))
					{
						this.progressInfo.TaskName = "Making " + product.ProductIdentity.Name + "read only";
						this.progressInfo.ModuleName = product.ProductIdentity.Name + " " + product.VersionName;
						this.currentProgress += 3;
						// Each read-only step adds 3 to whatever currentProgress reached. The
						// display is capped at 99 once the total reaches 98, so 100 is only set on
						// completion.
						if (this.currentProgress < 98)
						{
							this.progressInfo.Percent = this.currentProgress;
						}
						else
						{
							this.progressInfo.Percent = 99;
						}
						this.productId = product.ProductIdentity;
						this.productVersionName = product.VersionName;
						this.ctrlProvider.MakeReadonly(cSys.Information.Name, product.ProductIdentity.Name, product.ProductIdentity.Version);
					}
				}
				this.progressInfo.Percent = 100;
				this.progressInfo.TaskName = "System " + cSys.Information.Name + " is modified successfully";
				this.progressInfo.ProgressStatus = ProgressStatus.Completed;
				this.progressInfo.ModuleName = cSys.Information.Name;
				// Payload folders of products installed before the change are deleted from local
				// disk once the modification has succeeded.
				foreach (ProductInformation product in installedProducts)
				{
					if (Directory.Exists(product.ProductPayloadPath))
					{
						Directory.Delete(product.ProductPayloadPath, true);
					}
				}
				return result;
			}
			catch (NonABBRWAddinPreparedOptionNotSelectedOrLicensedException)
			{
				throw;
			}
			catch (BootServerUpgradationRequiredException)
			{
				this.currentProgress = 85;
				this.oneProductMaximumLimit = 0;
				this.progressInfo.Percent = 0;
				this.progressInfo.TaskName = "BootServer Upgradation is Required for system " + cSys.Information.Name;
				this.progressInfo.ProgressStatus = ProgressStatus.BootServerUpgradationRequired;
				this.progressInfo.ModuleName = cSys.Information.Name;
				return RestartMode.XStart;
			}
			catch (Exception ex)
			{
				this.currentProgress = 85;
				this.oneProductMaximumLimit = 0;
				this.progressInfo.Percent = 0;
				this.progressInfo.TaskName = "System " + cSys.Information.Name + " modification failed due to " + ex.Message;
				this.progressInfo.ProgressStatus = ProgressStatus.NoStatus;
				this.progressInfo.ModuleName = cSys.Information.Name;
				string error = this.CollectInnerExceptionMessage(ex);
				throw new SystemModificationFailedException("system modification failed due to " + ex.Message + "\n" + error);
			}
		}

		/// <summary>
		/// Joins the ToString of the exception and every inner exception, each preceded by a
		/// newline, outermost first. A null input gives an empty string.
		/// </summary>
		private string CollectInnerExceptionMessage(Exception ex)
		{
			string message = string.Empty;
			while (ex != null)
			{
				message = message + "\n" + ex.ToString();
				ex = ex.InnerException;
			}
			return message;
		}

		/// <summary>
		/// Method to install a product on a system
		/// </summary>
		/// <param name="product">An instance of ProductInformation.</param>
		/// <param name="systemName">Name of the system where product has to be installed.</param>
		private void InstallProduct(ProductInformation product, string systemName)
		{
			InstallProductContext installProductContext = this.prodmanager.GetInstallProductContext(product);
			installProductContext.ProductPackagesPath = product.ProductPayloadPath;
			this.prodmanager.Install(installProductContext);
		}

		/// <summary>
		/// Method to upgrade the bootserver product of a system
		/// </summary>
		/// <param name="cSys">An instance of ControllerSystem</param>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		[Obsolete]
		public RestartMode UpgradeBootServer(ControllerSystem cSys)
		{
			ProductInformation bootServer = null;
			string robotWarePayloadPath = "";
			foreach (ProductInformation product in cSys.GetProducts())
			{
				if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver")
				{
					bootServer = product;
				}
				if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware")
				{
					robotWarePayloadPath = product.ProductPayloadPath;
				}
			}
			// Without a bootserver product there is nothing to install. The message names
			// RobotWare's payload path, or is empty if there is no RobotWare product.
			if (bootServer == null)
			{
				throw new InvalidProductDistributionException("Product Distribution path " + robotWarePayloadPath + " does not have bootserver manifest file or rpks");
			}
			// The boot server install gets a 90-point share, so polling maps the installer's
			// percent one-to-one, starting from 1.
			this.oneProductMaximumLimit = 90;
			this.currentProgress = 1;
			this.progressInfo.Percent = this.currentProgress;
			this.progressInfo.TaskName = "Upgrading BootServer product " + bootServer.ProductIdentity.Version;
			this.progressInfo.ModuleName = bootServer.ProductIdentity.Name + " " + bootServer.VersionName;
			this.progressInfo.ProgressStatus = ProgressStatus.UpgradingBootServer;
			this.prodmanager = new ProductInstallationManager(this, cSys.Information.Name);
			this.productId = bootServer.ProductIdentity;
			this.productVersionName = bootServer.VersionName;
			InstallProductContext installProductContext = this.prodmanager.GetInstallProductContext(bootServer);
			installProductContext.ProductPackagesPath = bootServer.ProductPayloadPath;
			RestartMode result = this.prodmanager.Install(installProductContext);
			// A share of 0 and a base of 85 stop installer polling, so the 100 set here stays
			// visible.
			this.currentProgress = 85;
			this.oneProductMaximumLimit = 0;
			this.progressInfo.Percent = 100;
			this.progressInfo.TaskName = "Successfully Upgraded BootServer product " + bootServer.ProductIdentity.Version;
			this.progressInfo.ModuleName = bootServer.ProductIdentity.Name + " " + bootServer.VersionName;
			this.progressInfo.ProgressStatus = ProgressStatus.Completed;
			return result;
		}

		/// <summary>
		/// Gets or sets the controller platform type.
		/// </summary>
		/// <value>The controller platform type.</value>
		public PlatformType ControllerPlatformType { get; set; }

		/// <summary>
		/// Method to update settings for the tool
		/// </summary>
		/// <remarks>
		/// On a controller it is mandatory to set the selected options for installation and set the features of selected product.
		/// This method will make sure the required settings as specified in the <see cref="P:DRAVEVIO.Robotics.RIM.ControllerSystem.SelectedSettings"/>
		/// are created live on the controller.
		/// </remarks>
		/// <param name="settings">An instance of <see cref="T:DRAVEVIO.Robotics.RIM.Settings"/> that represents the settings to be applied on the tool</param>
		/// <param name="systemName">Name of the system </param>
		/// <param name="isNewSystemCreation">This boolean parameter specifies if the settings should be updated as part of new system creation</param>
		/// <param name="isSystemActivation">This boolean parameter indicates the system activation</param>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InternalSystemException">thrown when there is an internal exception while updating given settings on the controller.</exception>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		[Obsolete]
		internal RestartMode UpdateSettings(Settings settings, string systemName, bool isNewSystemCreation,bool isSystemActivation)
		{
			try
			{
				// Settings must come from SettingsManager. Any other instance is rejected before
				// temporary files are created.
				if (!settings.isSettingsGeneratedBySettingsManager)
				{
					throw new ProductSettingsException("Given settings is not generated by SettingsManager");
				}
				// A fresh random folder under the temp path holds system.xml, controller.rsf,
				// key.id and program.id, which are handed to the controller together and deleted
				// after a successful upload.
				string tempPath = Path.GetTempPath();
				string tempDirectoryName = Path.GetRandomFileName();
				string intTempPath = Path.Combine(tempPath, tempDirectoryName);
				string tempSysPath = Path.Combine(intTempPath, "system.xml");
				string tempRSFPath = Path.Combine(intTempPath, "controller.rsf");
				string tempKeyIdPath = Path.Combine(intTempPath, "key.id");
				string tempProgIdPath = Path.Combine(intTempPath, "program.id");
				Directory.CreateDirectory(intTempPath);
				ICollection<SystemFileProductInfo> collection = new List<SystemFileProductInfo>();
				List<ProductId> prodList = new List<ProductId>();
				// Program id entries follow the settings' product sequence. A product gets a
				// system file entry only when it has at least one selected feature.
				foreach (ProductInformation productInformation in settings.GetProductsSequence())
				{
					prodList.Add(productInformation.ProductIdentity);
					SystemProductInfo systemProductInfo = new SystemProductInfo();
					systemProductInfo.ProductInstallationPath = productInformation.ProductIdentity.Name + "_" + productInformation.ProductIdentity.Version;
					systemProductInfo.ProductIdentity = new OptionManager.ProductId(productInformation.ProductIdentity.Name, productInformation.ProductIdentity.Version, productInformation.Id);
					SystemFileProductInfo systemFileProductInfo = null;
					if (RobInstallManagerUtility.GetProductSelectedFeatures(productInformation.Id, settings.OptionMngrObject).Count > 0)
					{
						systemFileProductInfo = new SystemFileProductInfo(systemProductInfo, RobInstallManagerUtility.GetProductSelectedFeatures(productInformation.Id, settings.OptionMngrObject));
					}
					if (systemFileProductInfo != null)
					{
						systemFileProductInfo.LicenseSerialNumber = settings.OptionMngrObject.RobotWareLicenseSerialNumber;
						systemFileProductInfo.ProductType = productInformation.ProductIdentity.Name;
						systemFileProductInfo.RoboticsOptionObject = settings.OptionMngrObject;
						systemFileProductInfo.SystemFilePath = tempSysPath;
						systemFileProductInfo.SystemName = systemName;
						collection.Add(systemFileProductInfo);
					}
				}
				settings.SaveSystemFile(collection);
				settings.SaveKeyIdFile(tempKeyIdPath);
				settings.SaveToFile(tempRSFPath);
				RobInstallManagerUtility.CreateProgramId(tempProgIdPath, prodList, null, false);
				if (!this.ctrlProvider.UpdateSettings(settings, systemName, intTempPath, isNewSystemCreation,isSystemActivation))
				{
					throw new ProductSettingsException("The settings could not be applied to the system " + systemName);
				}
				Directory.Delete(intTempPath, true);
				// Activation is selected here for any call except a pure activation one. In the
				// boot server, a version above the threshold allows selecting the system directly.
				// Otherwise Restart is returned so a full restart picks it up.
				if (isNewSystemCreation || !isSystemActivation)
				{
					if (this.ctrlProvider.IsInBootserver())
					{
						string bootServerVersion = this.ctrlProvider.GetBootServerVersion();
						if (bootServerVersion != null)
						{
							if (VersionComparer.Compare(bootServerVersion, "6.04.0076") > 0)
								this.ctrlProvider.SelectSystemForActivation(systemName);
							else
								return RestartMode.Restart;
						}
					}
				}
				// Also returned when not in the boot server, or when the boot server version
				// cannot be read.
				return RestartMode.IStart;
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(this.CollectInnerExceptionMessage(ex));
			}
		}

		/// <summary>
		/// Method to make the controller restart
		/// </summary>
		/// <param name="restartMode">Enum indicating the restart mode. Controller can be restarted in either of the 3 modes.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Use <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> enum to specify restart.
		/// </param>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InvalidLogOnCredentialException">thrown when invalid credential is provided to connect to controller.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InternalSystemException">thrown when an exception occurred internally while handling restart operation.</exception>
		public void RestartController(RestartMode restartMode)
		{
			try
			{
				// Progress is cleared first, so a later poll does not show the previous
				// operation's state across the restart.
				this.progressInfo.Percent = 0;
				this.progressInfo.TaskName = "No Task";
				this.progressInfo.ProgressStatus = ProgressStatus.NoStatus;
				this.progressInfo.ModuleName = "Restart Mode";
				string mode = "";
				if (restartMode == RestartMode.Restart)
				{
					mode = "restart";
				}
				else if (restartMode == RestartMode.XStart)
				{
					mode = "xstart";
				}
				else
				{
					// Any mode other than Restart, XStart or IStart is rejected. That includes a
					// mode meaning "no restart".
					if (restartMode != RestartMode.IStart)
					{
						throw new ArgumentException("Wrong restart parameter");
					}
					// IStart is downgraded to a full restart in the boot server when its version
					// is at or below the threshold.
					if(this.ctrlProvider.IsInBootserver())
					{
						string bootServerVersion = this.ctrlProvider.GetBootServerVersion();
						if (bootServerVersion != null)
						{
							if (VersionComparer.Compare(bootServerVersion, "6.04.0076") > 0)
								mode = "istart";
							else
								mode = "restart";
						}
					}
					else
						mode = "istart";

				}
				this.ctrlProvider.RestartController(mode);
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(this.CollectInnerExceptionMessage(ex));
			}
		}

		/// <summary>
		/// Returns true if the logged in user has the grants to install software on controller
		/// </summary>
		/// <returns>returns true if user has installation grants.</returns>
		public bool HasLoggedInUserInstallationGrants()
		{
			return true;
		}

		/// <summary>
		/// This method gets the settings of the given system name.
		/// </summary>
		/// <param name="systemName">Name of the system to get the settings</param>
		/// <returns><see cref="M:DRAVEVIO.Robotics.RIM.RobotController.GetSystemSettings(System.String)" /></returns>
		[Obsolete("GetSystemSettings is deprecated. Use GetSystemSettings2 instead")]
		internal Settings GetSystemSettings(string systemName)
		{
			string settingsFile = null;
			string systemSettings = this.ctrlProvider.GetSystemSettings(systemName);
			// Only the first .rsf file is read. With none, settingsFile stays null, File.Exists is false,
			// null is returned and the local settings folder is kept.
			string[] files = Directory.GetFiles(systemSettings, "*.rsf");
			for (int i = 0; i < files.Length; i++)
			{
				settingsFile = files[i];
				break;
			}
			Settings result = null;
			if (File.Exists(settingsFile))
			{
				result = new Settings(settingsFile);
				// The local copy of the settings is removed once it has been loaded.
				Directory.Delete(systemSettings, true);
			}
			return result;
		}

		/// <summary>
		/// Gets the collection of licenses installed in the controller system.
		/// </summary>
		/// <param name="systemName">system name of the controller system.</param>
		/// <returns>License information object collection of installed licenses.</returns>
		internal IEnumerable<LicenseInformation> GetLicenses(string systemName)
		{
			List<LicenseInformation> licenses = new List<LicenseInformation>();
			string licenseFiles = this.ctrlProvider.GetLicenseFiles(systemName);
			
			// Licenses are read from a local copy of the controller's license folder, and the copy
			// is deleted afterwards.
			foreach (string path in Directory.GetFiles(licenseFiles, "*.rlf"))
			{
				LicenseInformation item = new LicenseInformation(path);
				licenses.Add(item);
			}
			Directory.Delete(licenseFiles, true);
			return licenses;
		}

		/// <summary>
		/// This method gets the settings of the given system name.
		/// </summary>
		/// <param name="systemName">Name of the system to get the settings</param>
		/// <returns>An instance of Settings2 that represents the installed system configuration</returns>
		internal Settings2 GetSystemSettings2(string systemName)
		{
			string settingsFile = null;
			string systemSettings = this.ctrlProvider.GetSystemSettings(systemName);
			// First non-empty .rsf file, or null when there is none. In that case null is returned
			// and the folder is left in place.
			settingsFile = (from file in Directory.GetFiles(systemSettings, "*.rsf")
				where file != null && file != string.Empty
				select file).FirstOrDefault<string>();
			Settings2 result = null;
			if (File.Exists(settingsFile))
			{
				result = new Settings2(settingsFile);
				Directory.Delete(systemSettings, true);
			}
			return result;
		}

		/// <summary>
		/// Method to create a system on the controller
		/// </summary>
		/// <remarks>
		/// Use GetProgress api to get the status of the progress of the API
		/// Note :
		/// RC Default sub system products should be selected when user select the Add-in product
		/// option paths should be modified as per the new location in restart
		/// each option should have an unique latest option path from its relative parent node
		/// then only its features will be selected
		/// </remarks>
		/// <param name="cSys">ControllerSystem2 object that represents given system configuration for system to be created on the controller.</param>
		/// <exception cref="T:System.ArgumentException">thrown when ControllerSystem2 object is null.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemCreationFailedException">thrown when an error while creating the system on the controller.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InValidSystemInfoException">thrown when the system name or handle is not valid or empty.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SettingsNotFoundException">thrown when the system to be created does not have any settings (<see cref="P:DRAVEVIO.Robotics.RIM.ControllerSystem2.SelectedSettings2" />).</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.ProductNotFoundException">thrown when the system to be created does not have RobotWare product in <see cref="M:DRAVEVIO.Robotics.RIM.ControllerSystem2.GetProducts" />.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemAlreadyExistException">thrown when the system with the same name already exist on controller.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InsufficientResourceException">thrown when the system to be created does not have enough memory to create the system.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.NonABBRWAddinPreparedOptionNotSelectedOrLicensedException">thrown when an non dravevio ad-in which depends on the dravevio robotware is not selected</exception>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		public RestartMode CreateSystem(ControllerSystem2 cSys)
		{
			try
			{
				if (cSys == null)
				{
					throw new ArgumentException("Given ControllerSystem object is null");
				}
				if (string.IsNullOrEmpty(cSys.Information.Name))
				{
					throw new InValidSystemInfoException("system name is NullOrEmpty");
				}
				if (string.IsNullOrEmpty(cSys.Information.Description))
				{
					cSys.Information.Description = "";
				}
				if (cSys.SelectedSettings2 == null)
				{
					throw new SettingsNotFoundException(cSys.Information.Name + " system does not have any settings");
				}
				if (!cSys.SelectedSettings2.isSettingsGeneratedBySettingsManager)
				{
					throw new SettingsNotFoundException(cSys.Information.Name + " system does not have any settings which is GeneratedBySettingsManager");
				}
				if (cSys.GetProducts().Count<ProductInformation>() == 0)
				{
					throw new ProductNotFoundException(cSys.Information.Name + " system does not have any products");
				}
				if (this.GetSystemNames().Contains(cSys.Information.Name))
				{
					throw new SystemAlreadyExistException(cSys.Information.Name + " system already exists");
				}
				foreach (LicenseInformation licenseInformation in cSys.GetLicenses())
				{
					if (licenseInformation.SerialNumber == "VIRTUAL_USE")
					{
						throw new InvalidLicenseException("VIRTUAL_USE is not allowed for RC and RC Simulation");
					}
				}
				string information;
				if (!RobInstallManagerUtility.IsNonDravevioAddinInstallable2(cSys, out information))
				{
					throw new NonABBRWAddinPreparedOptionNotSelectedOrLicensedException(information);
				}
				this.prodmanager = new ProductInstallationManager(this, cSys.Information.Name);
				ProductInformation robotWare = null;
				foreach (ProductInformation product in cSys.GetProducts())
				{
					if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware")
					{
						robotWare = product;
						break;
					}
				}
				// Unlike the older overload, a missing RobotWare product is only rejected after
				// the other checks. The boot server checks run only when RobotWare is present.
				if (robotWare != null)
				{
					if (this.SwitchToBootServer(robotWare))
					{
						return RestartMode.XStart;
					}
					this.BootServerUpgradationRequired(robotWare);
				}
				else
				{
					if (robotWare == null)
					{
						throw new ProductNotFoundException(cSys.Information.Name + " system does not have RobotWare product");
					}
				}
			}
			catch (NonABBRWAddinPreparedOptionNotSelectedOrLicensedException)
			{
				throw;
			}
			catch (BootServerUpgradationRequiredException)
			{
				this.currentProgress = 85;
				this.oneProductMaximumLimit = 0;
				this.progressInfo.Percent = 0;
				this.progressInfo.TaskName = "BootServer Upgradation is Required for system " + cSys.Information.Name;
				this.progressInfo.ModuleName = cSys.Information.Name;
				this.progressInfo.ProgressStatus = ProgressStatus.BootServerUpgradationRequired;
				return RestartMode.XStart;
			}
			catch (Exception ex)
			{
				// A null system is reported as the documented ArgumentException.
				if (cSys == null)
				{
					throw;
				}
				this.currentProgress = 85;
				this.oneProductMaximumLimit = 0;
				this.progressInfo.Percent = 0;
				this.progressInfo.TaskName = "System " + cSys.Information.Name + " creation failed due to " + ex.Message;
				this.progressInfo.ProgressStatus = ProgressStatus.NoStatus;
				this.progressInfo.ModuleName = cSys.Information.Name;
				string error = this.CollectInnerExceptionMessage(ex);
				throw new SystemCreationFailedException("system creation failed due to " + ex.Message + "\n" + error);
			}
			try
			{
				this.progressInfo.Percent = 1;
				this.progressInfo.TaskName = "Creating System " + cSys.Information.Name + " infra structure";
				this.progressInfo.ModuleName = cSys.Information.Name;
				this.progressInfo.ProgressStatus = ProgressStatus.CreatingSystemInfrastructure;
				this.ctrlProvider.CreateSystem(cSys.Information.Name, cSys.Information.Description);
				if (cSys.GetProducts().Count<ProductInformation>() > 1)
				{
					this.oneProductMaximumLimit = 80 / cSys.GetProducts().Count<ProductInformation>();
				}
				else
				{
					this.oneProductMaximumLimit = 80;
				}
				this.currentProgress = 0;
				foreach (ProductInformation product in cSys.GetProductsInSequence())
				{
					if (!(product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver"))
					{
						this.productId = product.ProductIdentity;
						this.productVersionName = product.VersionName;
						this.InstallProduct(product, cSys.Information.Name);
						this.currentProgress += this.oneProductMaximumLimit;
					}
				}
				// Jumps to 85 once installs are done and stops installer polling by zeroing the
				// share.
				this.currentProgress = 85;
				this.oneProductMaximumLimit = 0;
				List<string> licensePaths = new List<string>();
				this.progressInfo.Percent = 90;
				this.progressInfo.TaskName = "Installing required licenses for System " + cSys.Information.Name;
				this.progressInfo.ModuleName = cSys.Information.Name;
				this.progressInfo.ProgressStatus = ProgressStatus.InstallingLicense;
				foreach (LicenseInformation license in cSys.GetLicenses())
				{
					licensePaths.Add(license.Path);
				}
				this.ctrlProvider.InstallLicense(licensePaths, cSys.Information.Name);
				this.progressInfo.Percent = 99;
				this.progressInfo.TaskName = "Updating required settings for System " + cSys.Information.Name;
				this.progressInfo.ModuleName = cSys.Information.Name;
				this.progressInfo.ProgressStatus = ProgressStatus.UpdatingSettings;
				// In this overload settings are written before the products are made read-only,
				// and the read-only progress starts from 85.
				RestartMode restartMode = this.UpdateSettings(cSys.SelectedSettings2, cSys.Information.Name, true, false);
				foreach (ProductInformation product in cSys.GetProductsInSequence())
				{
					if (!(product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver"))
					{
						this.productId = product.ProductIdentity;
						this.productVersionName = product.VersionName;
						this.progressInfo.TaskName = "Making " + product.ProductIdentity.Name + "read only";
						this.progressInfo.ModuleName = product.ProductIdentity.Name + " " + product.VersionName;
						this.currentProgress += 3;
						// currentProgress is 85 here, so each product shows 88, 91, ... and is
						// capped at 99 from 100 upward.
						if (this.currentProgress < 100)
						{
							this.progressInfo.Percent = this.currentProgress;
						}
						else
						{
							this.progressInfo.Percent = 99;
						}
						this.progressInfo.ProgressStatus = ProgressStatus.UpdatingSettings;
						this.ctrlProvider.MakeReadonly(cSys.Information.Name, product.ProductIdentity.Name, product.ProductIdentity.Version);
					}
				}
				this.progressInfo.Percent = 100;
				this.progressInfo.TaskName = "System " + cSys.Information.Name + " is created successfully";
				this.progressInfo.ModuleName = cSys.Information.Name;
				this.progressInfo.ProgressStatus = ProgressStatus.Completed;
				return restartMode;
			}
			catch (Exception ex)
			{
				this.currentProgress = 85;
				this.oneProductMaximumLimit = 0;
				this.progressInfo.Percent = 0;
				this.progressInfo.TaskName = "System " + cSys.Information.Name + " creation failed due to " + ex.Message;
				this.progressInfo.ProgressStatus = ProgressStatus.NoStatus;
				this.progressInfo.ModuleName = cSys.Information.Name;
				this.ctrlProvider.DeleteSystem(cSys.Information.Name);
				string error = this.CollectInnerExceptionMessage(ex);
				throw new SystemCreationFailedException("system creation failed due to " + ex.Message + "\n" + error);
			}
		}

		/// <summary>
		/// Method to update settings for the tool based with Settings2
		/// </summary>
		/// <remarks>
		/// On a robot controller it is mandatory to set the selected options for installation and set the features of selected product.
		/// This method will make sure the required settings as specified in the <see cref="P:DRAVEVIO.Robotics.RIM.ControllerSystem2.SelectedSettings2"/>
		/// are created live on the controller.
		/// </remarks>
		/// <param name="settings">An instance of <see cref="T:DRAVEVIO.Robotics.RIM.Settings2"/> that represents the settings to be applied on the tool</param>
		/// <param name="systemName">Name of the system</param>
		/// <param name="isNewSystemCreation">This boolean parameter specifies if the settings should be updated as part of new system creation</param>
		/// <param name="isSystemActivation">This boolean parameter indicates the system activation</param>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InternalSystemException">thrown when there is an internal exception while updating given settings on the controller.</exception>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		internal RestartMode UpdateSettings(Settings2 settings, string systemName, bool isNewSystemCreation, bool isSystemActivation)
		{
			try
			{
				if (!settings.isSettingsGeneratedBySettingsManager)
				{
					throw new ProductSettingsException("Given settings is not generated by SettingsManager");
				}
				string tempPath = Path.GetTempPath();
				string tempDirectoryName = Path.GetRandomFileName();
				string intTempPath = Path.Combine(tempPath, tempDirectoryName);
				string tempSysPath = Path.Combine(intTempPath, "system.xml");
				string tempRSFPath = Path.Combine(intTempPath, "controller.rsf");
				string tempKeyIdPath = Path.Combine(intTempPath, "key.id");
				string tempProgIdPath = Path.Combine(intTempPath, "program.id");
				Directory.CreateDirectory(intTempPath);
				ICollection<SystemFileProductInfo> collection = new List<SystemFileProductInfo>();
				List<ProductId> prodList = new List<ProductId>();
				foreach (ProductInformation productInformation in settings.GetProductsSequence())
				{
					prodList.Add(productInformation.ProductIdentity);
					SystemProductInfo systemProductInfo = new SystemProductInfo();
					systemProductInfo.ProductInstallationPath = productInformation.ProductIdentity.Name + "_" + productInformation.ProductIdentity.Version;
					systemProductInfo.ProductIdentity = new OptionManager.ProductId(productInformation.ProductIdentity.Name, productInformation.ProductIdentity.Version, productInformation.Id);
					SystemFileProductInfo systemFileProductInfo = null;
					// Unlike the Settings overload, every product gets a system file entry, even
					// one with no selected options.
					systemFileProductInfo = new SystemFileProductInfo(systemProductInfo, RobInstallManagerUtility.GetProductSelectedOptions(productInformation.Id, settings.OptionMngrObject));
					if (systemFileProductInfo != null)
					{
						systemFileProductInfo.LicenseSerialNumber = settings.OptionMngrObject.RobotWareLicenseSerialNumber;
						systemFileProductInfo.ProductType = productInformation.ProductIdentity.Name;
						systemFileProductInfo.RoboticsOptionObject = settings.OptionMngrObject;
						systemFileProductInfo.SystemFilePath = tempSysPath;
						systemFileProductInfo.SystemName = systemName;
						collection.Add(systemFileProductInfo);
					}
				}
				settings.SaveSystemFile(collection);
				settings.SaveKeyIdFile(tempKeyIdPath);
				settings.SaveToFile(tempRSFPath);
				RobInstallManagerUtility.CreateProgramId(tempProgIdPath, prodList, null,false);
				if (!this.ctrlProvider.UpdateSettings(settings, systemName, intTempPath, isNewSystemCreation, isSystemActivation))
				{
					throw new ProductSettingsException("The settings could not be applied to the system " + systemName);
				}
				Directory.Delete(intTempPath, true);
				// Same activation rule as the Settings overload: select directly on a newer boot
				// server, otherwise ask for a full restart.
				if (isNewSystemCreation || !isSystemActivation)
				{
					if (this.ctrlProvider.IsInBootserver())
					{
						string bootServerVersion = this.ctrlProvider.GetBootServerVersion();
						if (bootServerVersion != null)
						{
							if (VersionComparer.Compare(bootServerVersion, "6.04.0076") > 0)
								this.ctrlProvider.SelectSystemForActivation(systemName);
							else
								return RestartMode.Restart;
						}
					}
				}
				return RestartMode.IStart;
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(this.CollectInnerExceptionMessage(ex));
			}
		}

		/// <summary>
		/// Method to upgrade the bootserver product of a system
		/// </summary>
		/// <param name="cSys">An instance of ControllerSystem2</param>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		public RestartMode UpgradeBootServer(ControllerSystem2 cSys)
		{
			ProductInformation bootServer = null;
			string robotWarePayloadPath = "";
			foreach (ProductInformation product in cSys.GetProducts())
			{
				if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver")
				{
					bootServer = product;
				}
				if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware")
				{
					robotWarePayloadPath = product.ProductPayloadPath;
				}
			}
			if (bootServer == null)
			{
				throw new InvalidProductDistributionException("Product Distribution path " + robotWarePayloadPath + " does not have bootserver manifest file or rpks");
			}
			// A 90-point share makes polling show the installer's percent almost directly,
			// starting from 1.
			this.oneProductMaximumLimit = 90;
			this.currentProgress = 1;
			this.progressInfo.Percent = this.currentProgress;
			this.progressInfo.TaskName = "Upgrading BootServer product " + bootServer.ProductIdentity.Version;
			this.progressInfo.ModuleName = bootServer.ProductIdentity.Name + " " + bootServer.VersionName;
			this.progressInfo.ProgressStatus = ProgressStatus.UpgradingBootServer;
			this.prodmanager = new ProductInstallationManager(this, cSys.Information.Name);
			this.productId = bootServer.ProductIdentity;
			this.productVersionName = bootServer.VersionName;
			InstallProductContext installProductContext = this.prodmanager.GetInstallProductContext(bootServer);
			installProductContext.ProductPackagesPath = bootServer.ProductPayloadPath;
			RestartMode result = this.prodmanager.Install(installProductContext);
			// Polling stops here because the share is 0 and the base is 85, so the final 100 is
			// kept.
			this.currentProgress = 85;
			this.oneProductMaximumLimit = 0;
			this.progressInfo.Percent = 100;
			this.progressInfo.ModuleName = bootServer.ProductIdentity.Name + " " + bootServer.VersionName;
			this.progressInfo.TaskName = "Successfully Upgraded BootServer product " + bootServer.ProductIdentity.Version;
			this.progressInfo.ProgressStatus = ProgressStatus.Completed;
			return result;
		}

		/// <summary>
		/// Method to modify an existing controller system
		/// </summary>
		/// <param name="cSys">An instance of <see cref="T:DRAVEVIO.Robotics.RIM.ControllerSystem2" /> that represents modified system configuration to be applied on controller</param>
		/// <exception cref="T:System.ArgumentException"> This exception is thrown when a null instance of ControllerSystem 2 is provided as input to the API</exception>
		/// <exception cref="T:System.InvalidOperationException">This exception is thrown when the system to be modified is not an active system on the controller.</exception>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		public RestartMode ModifySystem(ControllerSystem2 cSys)
		{
			if (cSys == null)
			{
				throw new ArgumentException("Given ControllerSystem object is null");
			}
			if (string.IsNullOrEmpty(cSys.Information.Name))
			{
				throw new ArgumentException("system name is NullOrEmpty");
			}
			if (this.ctrlProvider.GetActiveSystem() != cSys.Information.Name)
			{
				throw new InvalidOperationException("Only active or running system can be modified");
			}
			return this.ModifyRobotSystem(cSys);
		}

		private RestartMode ModifyRobotSystem(ControllerSystem2 cSys)
		{
			try
			{
				if (string.IsNullOrEmpty(cSys.Information.Description))
				{
					cSys.Information.Description = "";
				}
				if (cSys.SelectedSettings2 == null)
				{
					throw new SettingsNotFoundException(cSys.Information.Name + " does not have any settings");
				}
				if (!cSys.SelectedSettings2.isSettingsGeneratedBySettingsManager)
				{
					throw new SettingsNotFoundException(cSys.Information.Name + " does not have any settings which is GeneratedBySettingsManager");
				}
				if (!this.GetSystemNames().Contains(cSys.Information.Name))
				{
					throw new SystemNotFoundException(cSys.Information.Name + " system does not exist on robot controller");
				}
				foreach (LicenseInformation licenseInformation in cSys.GetLicenses())
				{
					if (licenseInformation.SerialNumber == "VIRTUAL_USE")
					{
						throw new InvalidLicenseException("VIRTUAL_USE is not allowed for RC and RC Simulation");
					}
				}
				string information;
				if (!RobInstallManagerUtility.IsNonDravevioAddinInstallable2(cSys, out information))
				{
					throw new NonABBRWAddinPreparedOptionNotSelectedOrLicensedException(information);
				}
				// Products installed before the change. They decide what is new, what is replaced
				// and which removals apply, and their payload folders are deleted after success.
				IEnumerable<ProductInformation> installedProducts = this.ctrlProvider.GetInstalledProducts(cSys.Information.Name);
				IEnumerable<ProductInformation> products = RobInstallManagerUtility.ResolveProductDependencies(cSys.GetProducts(), installedProducts);
				this.prodmanager = new ProductInstallationManager(this, cSys.Information.Name);
				ProductInformation robotWare = null;
				foreach (ProductInformation product in products)
				{
					if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware")
					{
						robotWare = product;
					}
				}
				if (robotWare != null)
				{
					if (this.SwitchToBootServer(robotWare))
					{
						return RestartMode.XStart;
					}
					this.BootServerUpgradationRequired(robotWare);
				}
				IEnumerable<ProductInformation> requestedProducts = cSys.GetProducts();
				List<ProductInformation> productsToInstall = new List<ProductInformation>();
				List<ProductInformation> replacedAddIns = new List<ProductInformation>();
				int installCount = 0;
				foreach (ProductInformation product in requestedProducts)
				{
					if (!installedProducts.Contains(product))
					{
						if (!Directory.Exists(product.ProductPayloadPath))
						{
							throw new ProductNotFoundException(string.Concat(new string[]
							{
								"System ",
								cSys.Information.Name,
								" product ",
								product.ProductIdentity.Name,
								" payload path is invalid"
							}));
						}
						if (!(product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver"))
						{
							productsToInstall.Add(product);
							installCount++;
						}
					}
					else if (product.IsReplaced && product.ProductType == ProductType.AddIn)
					{
						replacedAddIns.Add(product);
						productsToInstall.Add(product);
						installCount++;
					}
				}
				foreach (ProductInformation addIn in replacedAddIns)
				{
					this.progressInfo.TaskName = "UnInstalling the " + addIn.ProductIdentity.Name + "_" + addIn.ProductIdentity.Version;
					this.progressInfo.ModuleName = addIn.ProductIdentity.Name + " " + addIn.VersionName;
					this.progressInfo.ProgressStatus = ProgressStatus.UnInstallingProduct;
					this.prodmanager.Uninstall(addIn.ProductIdentity);
				}
				// This loop has no effect other than enumerating the installed products. In this
				// overload, read-only flags are not lifted before installing.
				foreach (ProductInformation product in this.ctrlProvider.GetInstalledProducts(cSys.Information.Name))
				{
					if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware")
					{
						break;
					}
				}
				if (productsToInstall.Count<ProductInformation>() != 0)
				{
					this.oneProductMaximumLimit = 80 / installCount;
					this.currentProgress = 0;
					this.progressInfo.ProgressStatus = ProgressStatus.InstallingProduct;
					foreach (ProductInformation product in productsToInstall)
					{
						this.productId = product.ProductIdentity;
						this.productVersionName = product.VersionName;
						this.InstallProduct(product, cSys.Information.Name);
						// In this overload each product is made read-only right after its own
						// install, instead of in a separate pass at the end.
						this.ctrlProvider.MakeReadonly(cSys.Information.Name, product.ProductIdentity.Name, product.ProductIdentity.Version);
						this.currentProgress += this.oneProductMaximumLimit;
					}
				}
				List<LicenseInformation> controllerLicenses = new List<LicenseInformation>();
				string licenseFiles = this.ctrlProvider.GetLicenseFiles(cSys.Information.Name);
				foreach (string path in Directory.GetFiles(licenseFiles, "*.rlf"))
				{
					LicenseInformation license = new LicenseInformation(path);
					controllerLicenses.Add(license);
				}
				Directory.Delete(licenseFiles, true);
				IEnumerable<LicenseInformation> licenses = cSys.GetLicenses();
				List<LicenseInformation> licensesToRemove = new List<LicenseInformation>();
				foreach (LicenseInformation license in cSys.removeLicensesList)
				{
					if (!licenses.Contains(license))
					{
						licensesToRemove.Add(license);
					}
				}
				foreach (LicenseInformation license in licensesToRemove)
				{
					if (controllerLicenses.Contains(license))
					{
						this.ctrlProvider.UnInstallLicense(Path.GetFileName(license.Path), cSys.Information.Name);
					}
				}
				List<string> licensePathsToInstall = new List<string>();
				foreach (LicenseInformation license in licenses)
				{
					if (!controllerLicenses.Contains(license))
					{
						if (!File.Exists(license.Path))
						{
							throw new LicenseNotFoundException(string.Concat(new string[]
							{
								"System ",
								cSys.Information.Name,
								" license ",
								license.SerialNumber,
								" does not have valid path"
							}));
						}
						licensePathsToInstall.Add(license.Path);
					}
				}
				if (licensePathsToInstall.Count<string>() != 0)
				{
					this.currentProgress = 85;
					this.oneProductMaximumLimit = 0;
					this.progressInfo.Percent = 85;
					this.progressInfo.TaskName = "Installing required licenses for System " + cSys.Information.Name;
					this.progressInfo.ModuleName = cSys.Information.Name;
					this.progressInfo.ProgressStatus = ProgressStatus.InstallingLicense;
					this.ctrlProvider.InstallLicense(licensePathsToInstall, cSys.Information.Name);
				}
				this.progressInfo.Percent = 90;
				this.progressInfo.TaskName = "Updating required settings for System " + cSys.Information.Name;
				this.progressInfo.ModuleName = cSys.Information.Name;
				this.progressInfo.ProgressStatus = ProgressStatus.UpdatingSettings;
				RestartMode result = this.UpdateSettings(cSys.SelectedSettings2, cSys.Information.Name, false, false);
				IEnumerable<ProductInformation> removedProductsList = cSys.removeProductsList;
				List<ProductInformation> productsToRemove = new List<ProductInformation>();
				foreach (ProductInformation product in removedProductsList)
				{
					// Only products that were installed before the change and are no longer
					// requested are queued for removal.
					if (!requestedProducts.Contains(product) && installedProducts.Contains(product))
					{
						productsToRemove.Add(product);
					}
				}
				int uninstallStep = 0;
				foreach (ProductInformation product in RobInstallManagerUtility.GetUnInstallationSequence(productsToRemove))
				{
					if (installedProducts.Contains(product))
					{
						this.progressInfo.Percent = 95 + uninstallStep;
						this.progressInfo.TaskName = string.Concat(new string[]
						{
							"UnInstalling required product ",
							product.ProductIdentity.Name,
							" ",
							product.ProductIdentity.Version,
							" for System ",
							cSys.Information.Name
						});
						this.progressInfo.ProgressStatus = ProgressStatus.UnInstallingProduct;
						this.progressInfo.ModuleName = product.ProductIdentity.Name + " " + product.VersionName;
						this.prodmanager.Uninstall(product.ProductIdentity);
						uninstallStep++;
						if (this.progressInfo.Percent == 99)
						{
							uninstallStep = 4;
						}
					}
				}
				this.progressInfo.Percent = 100;
				this.progressInfo.TaskName = "System " + cSys.Information.Name + " is modified successfully";
				this.progressInfo.ProgressStatus = ProgressStatus.Completed;
				foreach (ProductInformation product in installedProducts)
				{
					if (Directory.Exists(product.ProductPayloadPath))
					{
						Directory.Delete(product.ProductPayloadPath, true);
					}
				}
				// Only updates the displayed percent and the current product. No read-only call is
				// made here, and the percent is reset to 100 right after.
				foreach (ProductInformation product in cSys.GetProductsInSequence())
				{
					if (!(product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver"))
					{
						if (this.currentProgress < 100)
						{
							this.progressInfo.Percent = this.currentProgress;
						}
						else
						{
							this.progressInfo.Percent = 99;
						}
						this.productId = product.ProductIdentity;
						this.productVersionName = product.VersionName;
					}
				}
				this.progressInfo.Percent = 100;
				this.progressInfo.TaskName = "System " + cSys.Information.Name + " is modified successfully";
				this.progressInfo.ProgressStatus = ProgressStatus.Completed;
				this.progressInfo.ModuleName = cSys.Information.Name;
				return result;
			}
			catch (NonABBRWAddinPreparedOptionNotSelectedOrLicensedException)
			{
				throw;
			}
			catch (BootServerUpgradationRequiredException)
			{
				this.currentProgress = 85;
				this.oneProductMaximumLimit = 0;
				this.progressInfo.Percent = 0;
				this.progressInfo.TaskName = "BootServer Upgradation is Required for system " + cSys.Information.Name;
				this.progressInfo.ProgressStatus = ProgressStatus.BootServerUpgradationRequired;
				this.progressInfo.ModuleName = cSys.Information.Name;
				return RestartMode.XStart;
			}
			catch (Exception ex)
			{
				this.currentProgress = 85;
				this.oneProductMaximumLimit = 0;
				this.progressInfo.Percent = 0;
				this.progressInfo.TaskName = "System " + cSys.Information.Name + " modification failed due to " + ex.Message;
				this.progressInfo.ProgressStatus = ProgressStatus.NoStatus;
				this.progressInfo.ModuleName = cSys.Information.Name;
				string error = this.CollectInnerExceptionMessage(ex);
				throw new SystemModificationFailedException("system modification failed due to " + ex.Message + "\n" + error);
			}
		}

		/// <summary>
		/// Method to modify an existing controller system
		/// </summary>
		/// <param name="cSys">An instance of <see cref="T:DRAVEVIO.Robotics.RIM.ControllerSystem2" /> that represents modified system configuration to be applied on controller</param>
		/// <exception cref="T:System.ArgumentException"> This exception is thrown when a null instance of ControllerSystem 2 is provided as input to the API</exception>
		/// <returns>This method returns an enum of type <see cref="T:DRAVEVIO.Robotics.RIM.RestartMode" /> indicating the required controller restart mode.
		/// Using XStart mode stops/starts the controller application, that is the RAPID tasks are restarted followed by RobotWare app restart,
		/// Using XStart mode stops/starts the controller application and controller operating system, that is the controller is shut down to BOOTmon and restarted followed by boot of operating system, and the controller application.
		/// Using Restart mode restarts the controller and also restarts the controller application.Use Restart mode with caution because it may cause unexpected motion.
		/// Since no changes are made in Controller, Application Restart mode will be none.
		/// </returns>
		public RestartMode ModifySystemAfterBSUpgrade(ControllerSystem2 cSys)
		{
			if (cSys == null)
			{
				throw new ArgumentException("Given ControllerSystem object is null");
			}
			if (string.IsNullOrEmpty(cSys.Information.Name))
			{
				throw new ArgumentException("system name is NullOrEmpty");
			}
			return this.ModifyRobotSystem(cSys);
		}

		/// <summary>
		/// Method to delete system from the controller
		/// </summary>
		/// <param name="cSys">ControllerSystem2 object that represents given system to be deleted on the controller.</param>
		/// <exception cref="T:System.ArgumentException">thrown when ControllerSystem2 object is null.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemDeletionFailedException">thrown when an error occurs while deleting the system from the controller.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.ActiveSystemException">thrown when the system to be deleted is active system on the controller.</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.InValidSystemInfoException">thrown when the system name or handle is not valid or empty.</exception>
		public void DeleteSystem(ControllerSystem2 cSys)
		{
			if (cSys == null)
			{
				throw new ArgumentException("Given ControllerSystem object is null");
			}
			if (string.IsNullOrEmpty(cSys.Information.Name))
			{
				throw new InValidSystemInfoException("system name is NullOrEmpty");
			}
			if (this.GetActiveSystem() != cSys.Information.Name)
			{
				this.ctrlProvider.DeleteSystem(cSys.Information.Name);
				return;
			}
			throw new ActiveSystemException();
		}

		/// <summary>
		/// Method to get the clone of the controller system installed on the controller based Settings2
		/// </summary>
		/// <param name="systemName">Name of the system to get the configuration</param>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SystemNotFoundException">Thrown when system does not exist on controller</exception>
		/// <exception cref="T:DRAVEVIO.Robotics.RIM.SettingsNotFoundException">Thrown when system does not have any settings to read</exception>
		/// <returns>This method returns an instance of <see cref="T:DRAVEVIO.Robotics.RIM.ControllerSystem2" /> which represents the clone of the system on the controller</returns>
		public ControllerSystem2 GetSystemInformation2(string systemName)
		{
			ControllerSystem2 controllerSystem = null;
			try
			{
				SystemInfo systemInformation = this.ctrlProvider.GetSystemInformation(systemName);
				if (systemInformation == null)
				{
					throw new SystemNotFoundException("System not exist in controller");
				}
				controllerSystem = new ControllerSystem2(systemInformation);
				controllerSystem.SelectedSettings2 = this.GetSystemSettings2(controllerSystem.Information.Name);
				if (controllerSystem.SelectedSettings2 == null)
				{
					throw new SettingsNotFoundException(systemName + " system does not has settings");
				}
				foreach (LicenseInformation lic in this.ctrlProvider.GetSystemLicenses(systemInformation.Name))
				{
					controllerSystem.AddLicense(lic);
				}
				foreach (ProductInformation productInformation in this.ctrlProvider.GetInstalledProducts(systemInformation.Name))
				{
					// InstallationSequence is the product's index in the stored settings by exact
					// id. Installed products not in the settings get null.
					if (controllerSystem.SelectedSettings2.Products.Any((ProductInformation p) => p.Id == productInformation.Id))
					{
						productInformation.InstallationSequence = new int?(controllerSystem.SelectedSettings2.Products.ToList<ProductInformation>().FindIndex((ProductInformation pid) => pid.Id == productInformation.Id));
					}
					else
					{
						productInformation.InstallationSequence = null;
					}
					controllerSystem.AddProduct(productInformation);
				}
			}
			catch (InternalSystemException ex)
			{
				throw new InternalSystemException(this.CollectInnerExceptionMessage(ex));
			}
			return controllerSystem;
		}

		private string productVersionName = string.Empty;

		/// <summary>
		/// Points of the progress bar shared among product installs. The code uses the literal 80
		/// rather than this constant.
		/// </summary>
		private const int allProductsMaximumLimit = 80;

		private ProductInstallationManager prodmanager;

		/// <summary>
		/// Base percent that GetSystemProgress adds the current product's scaled progress to.
		/// </summary>
		private int currentProgress;

		/// <summary>
		/// Share of the bar given to one product install. Zero also tells GetSystemProgress not to
		/// poll the installer.
		/// </summary>
		private int oneProductMaximumLimit;

		private ProductId productId;

		internal ControllerProvider ctrlProvider;
	}
}
