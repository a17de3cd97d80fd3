using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using IronPython.Compiler;
using IronPython.Hosting;
using IronPython.Modules;
using IronPython.Runtime;
using List = IronPython.Runtime.PythonList;

using System.Reflection;


namespace DRAVEVIO.Robotics.RIM
{
	internal class ControllerProvider
	{
		/// <summary>
		/// The ironpython engine.
		/// </summary>
		private dynamic pyEngine;
		/// <summary>
		/// The ironpython scope.
		/// </summary>
		private dynamic pyScope;
		/// <summary>
		/// The ironpython rim object.
		/// </summary>
		private dynamic rim;
		/// <summary>
		/// Represents the Python runtime.
		/// </summary>
		private PythonRuntime _pyRuntime;
		/// <summary>
		/// Collects the directories of the files extracted by the python layer for getting analysed,
		/// so that they can be cleaned up later and no extra files are left on the machine.
		/// </summary>
		internal List<string> cleanUpPaths = new List<string>();

		/// <summary>
		/// These caches belong to this instance, so each controller keeps its own list of system
		/// names, and a Connect marks it stale.
		/// </summary>
		private List<string> systemNames = new List<string>();
		private bool         needFreshSystemList = true;

		/// <summary>
		/// Cached details are keyed by system name and are dropped only by DeleteSystem and
		/// RenameSystem. Nothing else refreshes them, so details changed on the controller by other
		/// means stay as first read.
		/// </summary>
		private Dictionary<string, SystemInfo> systemsInfo = new Dictionary<string, SystemInfo>();

		public ControllerProvider()
		{
			_pyRuntime = PythonRuntime.Instance();
			pyEngine = _pyRuntime.Engine;
			pyScope = _pyRuntime.Scope;
		}

		internal void Connect(string ipAddress, string username, string password)
		{
			// The user name and password go to the scripting layer as Base64 of their UTF-8 bytes,
			// for example "ab" becomes "YWI=".
			rim = pyEngine.Operations.Invoke(pyScope.GetVariable("RobInstallManagerInterface"), new object[] {
				ipAddress,
				Convert.ToBase64String(Encoding.UTF8.GetBytes(username)),
				Convert.ToBase64String(Encoding.UTF8.GetBytes(password))
			});
			if (rim == null) throw new ConnectionFailedException("Connection failed");
			// A new connection may reach a different controller, so the next GetSystemList must
			// fetch names again instead of using the cache.
			needFreshSystemList = true;
		}

		/// <summary>
		/// Fetches the system information of the given system from the controller and caches it.
		/// </summary>
		/// <exception cref="InternalSystemException">Thrown when the controller throws an exception.</exception>
		internal SystemInfo GetSystemInformation(string system_name)
		{
			try
			{
				if (system_name == null) {
					return null ;
				}

				SystemInfo systemInfo = new SystemInfo();
				// A cache hit returns before any call to the controller, so the freshly built
				// object above is discarded in that case.
				if (systemsInfo.ContainsKey(system_name))
				{
					return systemsInfo[system_name];
				}

				List systemDetails = rim.get_system_details(system_name);
				foreach (PythonTuple tuple in systemDetails)
				{
					// The controller may report each field under either of two key spellings, so
					// both are accepted. Entries with unknown keys or blank values leave the
					// matching property at its default.
					if (tuple[0].ToString() == "systems-name" || tuple[0].ToString()=="name")
					{
						if (!string.IsNullOrWhiteSpace(tuple[1].ToString()))
						{
							systemInfo.Name = tuple[1].ToString();
						}
					}
					else if (tuple[0].ToString() == "systems-modified" || tuple[0].ToString()=="last-modified-date")
					{
						if (!string.IsNullOrWhiteSpace(tuple[1].ToString()))
						{
							// Dates are parsed with the culture created from the empty name, which
							// is the invariant culture, so parsing does not depend on the
							// machine's regional settings.
							systemInfo.LastModifiedTime = Convert.ToDateTime(tuple[1].ToString(), System.Globalization.CultureInfo.CreateSpecificCulture(""));
						}
					}
					else if (tuple[0].ToString() == "systems-creation" || tuple[0].ToString()=="creation-date")
					{
						if (!string.IsNullOrWhiteSpace(tuple[1].ToString()))
						{
							systemInfo.CreationTime = Convert.ToDateTime(tuple[1].ToString(), System.Globalization.CultureInfo.CreateSpecificCulture(""));
						}
					}
					else if (tuple[0].ToString() == "systems-id" || tuple[0].ToString()=="id" )
					{
						if (!string.IsNullOrWhiteSpace(tuple[1].ToString()))
						{
							systemInfo.Id = tuple[1].ToString();
						}
					}
					else if (tuple[0].ToString() == "systems-desc" || tuple[0].ToString()=="desc" )
					{
						if (!string.IsNullOrWhiteSpace(tuple[1].ToString()))
						{
							systemInfo.Description = tuple[1].ToString();
						}
					}
				}

				// Add is used rather than the indexer, so the cache check above must stay first.
				// Without it, a second fetch for the same name would throw on the duplicate key.
				systemsInfo.Add(system_name, systemInfo);

				return systemInfo;
			}
			catch (Exception ex)
			{
				// The method name is passed so the combined message shows which call into the
				// scripting layer failed.
				throw new InternalSystemException(CollectInnerExceptionMessage(ex, MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Gets the product list of all the products installed for the active system.
		/// </summary>
		/// <returns>System information in form of List of Product Information.</returns>
		/// <exception cref="InternalSystemException">Thrown when controller throws exception.</exception>
		/// <exception cref="ArgumentException">Thrown when Information from the controller is in Wrong Format.</exception>
		internal List<ProductInformation> GetSystemProductList(string system_name = null)
		{
			try
			{
				// Membership is checked against the name list, fetched again when it is stale.
				if (GetSystemList().Contains(system_name))
				{
					List productListValues = rim.get_system_product_list(system_name);
					List<ProductInformation> productList = new List<ProductInformation>();
					foreach (PythonDictionary pythonDictionary in productListValues)
					{
						//name and version are required fields so version and name should not be empty.
						if (!string.IsNullOrWhiteSpace(pythonDictionary["version"].ToString()) && !string.IsNullOrWhiteSpace(pythonDictionary["name"].ToString()))
						{
							// Each product's manifest is pulled from the controller to build its
							// ProductInformation. That also records the manifest's folder in
							// cleanUpPaths.
							string manifestfilepath = GetProductManifest(pythonDictionary["name"].ToString(),pythonDictionary["version"].ToString(), system_name, null);
							productList.Add(new ProductInformation(manifestfilepath));
						}
						else
						{
							throw new ArgumentException("Information from Controller in Wrong Format");
						}
					}

					//update with bootserver information
					PythonDictionary pythonDictionaryBootServer = rim.get_bootserver_info();
					if (!string.IsNullOrWhiteSpace(pythonDictionaryBootServer["version"].ToString()) && !string.IsNullOrWhiteSpace(pythonDictionaryBootServer["name"].ToString()))
					{
						ProductInformation bsinfo = new ProductInformation();
						bsinfo.ProductType = ProductType.BootServer;
						ProductId id = new ProductId(pythonDictionaryBootServer["name"].ToString(), pythonDictionaryBootServer["version"].ToString());
						bsinfo.ProductIdentity = id;
						bsinfo.Publisher = "DRAVEVIO";
						bsinfo.Copyright = "Copyright (C) 2013 DRAVEVIO";
						bsinfo.ProductType = ProductType.BootServer;
						productList.Add(bsinfo);
					}
					else
					{
						throw new ArgumentException("Information from Controller in Wrong Format");
					}
					return productList;
				}
				else
				{
					// This exception is caught by the handler below and reaches the caller wrapped
					// in an InternalSystemException, like every other failure here.
					throw new ControllerDoesNotExistException(String.Format("System {0} doesn't exists", system_name));
				}
			}
			catch (Exception ex)
			{
				// Any ArgumentException raised above for a malformed entry is also wrapped here,
				// so callers see only InternalSystemException.
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Gets the installation status of the active system.
		/// </summary>
		/// <returns>Integer representing the controller state.</returns>
		internal int GetInstallationStatus()
		{
			return rim.get_installation_status();
		}

		/// <summary>
		/// Check the product is active in the controller.
		/// </summary>
		/// <param name="product">The product to look for.</param>
		/// <param name="systemName">The system to look in.</param>
		/// <returns>True if present false if not.</returns>
		internal bool IsProductInUse(ProductId product, string systemName)
		{
			bool isInUse = false;
			// This goes through GetSystemProductList, so it throws for a system that is not in the
			// cached name list. It does not return false in that case.
			foreach (ProductInformation p in GetSystemProductList(systemName))
			{
				// A product counts as in use only when both name and version match exactly.
				if (p.ProductIdentity.Name.Equals(product.Name) && p.ProductIdentity.Version.Equals(product.Version))
				{
					isInUse = true;
					break;
				}
			}
			return isInUse;
		}

		/// <summary>
		/// Gets the location of the manifest file of a product from the controller.
		/// </summary>
		/// <param name="product_name">The product name.</param>
		/// <param name="product_version">The product version.</param>
		/// <param name="systemName">The system name.</param>
		/// <param name="path">The path where the manifest is found.</param>
		/// <returns>Manifest file path.</returns>
		internal string GetProductManifest(string product_name, string product_version, string systemName, string path)
		{
			try
			{
				string manifestfilepath = rim.retreive_product_manifest(product_name, product_version, systemName, path);
				// The parent directory is recorded rather than the file itself, so a later cleanup
				// can remove the whole extracted folder.
				cleanUpPaths.Add(Directory.GetParent(manifestfilepath).FullName);
				return manifestfilepath;
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(
					CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name)
					+ String.Format(
						"\n    productName: {0} productVersion: {1} systemName: {2} path: {3}",
						product_name,
						product_version,
						systemName,
						path
					)
				);
			}
		}

		/// <summary>
		/// Gets all the license files from the controller.
		/// </summary>
		/// <param name="systemName">The system whose licenses are fetched.</param>
		/// <returns>Directory path of all the license files.</returns>
		internal string GetLicenseFiles(string systemName)
		{
			try
			{
				return rim.get_license_file(systemName);
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex, MethodBase.GetCurrentMethod().Name));
			}
		}

		internal IEnumerable<LicenseInformation> GetSystemLicenses(string systemName)
		{
			List<LicenseInformation> licenceInformation = new List<LicenseInformation>();
			string directoryPath = GetLicenseFiles(systemName);
			try
			{
				// Only files with the .rlf extension are read as licenses. Other files in the folder
				// are ignored.
				foreach (string filePath in Directory.GetFiles(directoryPath, "*.rlf"))
				{
					LicenseInformation licence = new LicenseInformation(filePath);
					licenceInformation.Add(licence);
				}
			}
			finally
			{
				// The fetched folder is deleted recursively once it has been read, or a license
				// file failed to load, so the returned objects must not depend on the files still
				// being there.
				Directory.Delete(directoryPath, true);
			}
			return licenceInformation;
		}

		/// <summary>
		/// Updates the product manifest file in the controller.
		/// </summary>
		/// <param name="installctx">The installation parameters.</param>
		/// <returns>True on success false on failure.</returns>
		internal bool UpdateProductManifest(InstallProductContext installctx, string systemName)
		{
			try
			{
				string manifest_file_name = Path.GetFileName(installctx.ProductManifestFilePath);
				string manifest_FilePath = Path.GetDirectoryName(installctx.ProductManifestFilePath);
				rim.update_product_manifest(installctx.ProductIdentity.Name, installctx.ProductIdentity.Version.ToString(), manifest_file_name, manifest_FilePath, systemName);
				return true;
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex, MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Gets the product list of all the products installed for the active system.
		/// </summary>
		/// <returns>System information in form of List of Product Information.</returns>
		/// <exception cref="InternalSystemException">Thrown when controller throws exception.</exception>
		/// <exception cref="ArgumentException">Thrown when Information from the controller is in Wrong Format.</exception>
		internal List<ProductInformation> GetInstalledProducts(string systemName)
		{
			try
			{
				List productListValues = rim.get_installed_products(systemName);
				List<ProductInformation> productList = new List<ProductInformation>();
				foreach (PythonDictionary pythonDictionary in productListValues)
				{
					//name and version are required fields so version and name should not be empty.
					if (!string.IsNullOrWhiteSpace(pythonDictionary["version"].ToString()) && !string.IsNullOrWhiteSpace(pythonDictionary["name"].ToString()))
					{
						ProductInformation productInformation = new ProductInformation(GetProductManifest(pythonDictionary["name"].ToString(), pythonDictionary["version"].ToString(), systemName, null));
						productList.Add(productInformation);
					}
					else
					{
						throw new ArgumentException("Information from Controller in Wrong Format");
					}
				}

				//update with bootserver information
				PythonDictionary pythonDictionaryBootServer = rim.get_bootserver_info();
				if (!string.IsNullOrWhiteSpace(pythonDictionaryBootServer["version"].ToString()) && !string.IsNullOrWhiteSpace(pythonDictionaryBootServer["name"].ToString()))
				{
					ProductInformation bsinfo = new ProductInformation();
					bsinfo.ProductType = ProductType.BootServer;
					ProductId id = new ProductId(pythonDictionaryBootServer["name"].ToString(), pythonDictionaryBootServer["version"].ToString());
					bsinfo.ProductIdentity = id;
					// The product catalogue has no entry for the boot server, so its Id is set by
					// hand here. GetSystemProductList leaves it unset.
					bsinfo.Id = "dravevio.robotics.robotware.bootserver"; //no match in products catalogue for bootserver. So need to set the product Id.
					bsinfo.Publisher = "DRAVEVIO";
					bsinfo.Copyright = "Copyright (C) 2013 DRAVEVIO";
					bsinfo.ProductType = ProductType.BootServer;
					productList.Add(bsinfo);
				}
				else
				{
					throw new ArgumentException("Information from Controller in Wrong Format");
				}

				return productList;
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Gets the name of the active system.
		/// </summary>
		/// <returns>Name of the active system.</returns>
		internal string GetActiveSystem()
		{
			try
			{
				string systemName = rim.get_active_system();
				// An empty name from the controller means no system is active, and it is reported
				// to callers as null.
				if (systemName == "")
					systemName = null;
				return systemName;
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex, MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Get a list of all the systems in the controller.
		/// </summary>
		/// <returns></returns>
		internal IEnumerable<string> GetSystemList()
		{
			try
			{
				// The controller is asked only while the cache is marked stale. Later calls return
				// the same shared list object, which the delete, rename and create methods edit in
				// place.
				if (needFreshSystemList) {
					List systemLists = rim.get_system_list();
					// The list is cleared before refilling, so a null or empty reply leaves no
					// names cached and still marks the list as fresh.
					systemNames.Clear();
					if (systemLists != null && systemLists.Count > 0)
					{
						foreach(string name in systemLists)
						{
							systemNames.Add(name);
						}
					}

					needFreshSystemList = false ;
				}

				return systemNames;
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		internal void DeleteSystem(string systemName)
		{
			rim.delete_system(systemName, null);
			// Both caches are updated only after the controller call returns without throwing, so
			// a failed delete leaves them unchanged.
			systemsInfo.Remove(systemName);
			systemNames.Remove(systemName);
		}

		/// <summary>
		/// Renames a system on the controller.
		/// </summary>
		/// <param name="newName">The new name for the system</param>
		/// <param name="oldName">The old name of the system</param>
		/// <returns>True on success. False if system is not found on controller.</returns>
		internal bool RenameSystem(string newName, string oldName)
		{
			bool result = rim.rename_system(newName, oldName);
			// The caches change only on success. The new name gets no details entry until
			// GetSystemInformation is next called for it.
			if (result) {
				systemsInfo.Remove(oldName);
				systemNames.Remove(oldName);
				systemNames.Add(newName);
			}
			return result;
		}

		/// <summary>
		/// Gets the settings of a sustem from the controller
		/// </summary>
		/// <param name="system_name"></param>
		/// <returns></returns>
		/// <exception cref="DRAVEVIO.Robotics.RIM.InternalSystemException">If the Settings is not found or some other exception</exception>
		internal string GetSystemSettings(string system_name)
		{
			try
			{
				return rim.retreive_system_settings(system_name);
			}
			catch (Exception ex)
			{
				string message = CollectInnerExceptionMessage(ex, MethodBase.GetCurrentMethod().Name);
				throw new InternalSystemException("Settings not Found" + message);
			}
		}

		/// <summary>
		/// Gets the default settings from the controller, these are the settings defined in the bootserver.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="DRAVEVIO.Robotics.RIM.InternalSystemException">If the Settings is not found or some other exception</exception>
		internal string GetDefaultSettings()
		{
			try
			{
				return rim.retreive_default_settings();
			}
			catch (Exception ex)
			{
				string message = CollectInnerExceptionMessage(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
				throw new InternalSystemException("Default Settings not Found " + message);
			}
		}

		/// <summary>
		/// Check the bootserver is upgrade or downgrade
		/// </summary>
		/// <param name="productId"></param>
		/// <returns></returns>
		private bool IsBootServerUpgradeRequired(ProductId productId)
		{
			PythonDictionary pythonDictionaryBootServer = rim.get_bootserver_info();

			// Only the version comparison decides the result. The name comparison takes no part in
			// it.
			bool checkForProductName = pythonDictionaryBootServer["name"].ToString() != productId.Name;
			VersionComparer versionComparer = new VersionComparer(productId.Version, pythonDictionaryBootServer["version"].ToString());
			// This is true only when the requested boot server version is greater than the
			// installed one. Equal or older versions skip the install.
			bool checkForUpgrade = versionComparer.VersionGreaterThan;

			if (checkForUpgrade) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Get the bootserver version in the controller.
		/// </summary>
		/// <returns></returns>
		internal string GetBootServerVersion()
		{
			PythonDictionary pythonDictionaryBootServer = rim.get_bootserver_info();
			// A null reply yields null here, but the other boot server readers index the reply
			// without this check.
			if (pythonDictionaryBootServer == null)
			{
				return null;
			}
			else
			{
				return pythonDictionaryBootServer["version"].ToString();
			}
		}

		/// <summary>
		/// Installs a package to the controller.
		/// </summary>
		/// <param name="installCtx">The installation parameters of the product.</param>
		/// <param name="systemName">The system to install the product in.</param>
		/// <returns>True on success false on failure</returns>
		internal bool InstallProduct(InstallProductContext installCtx, string systemName)
		{
			try
			{
				bool result = true;

				//To convert the ienumerable product packages into a list
				List pkgs = new List();
				// The product packages are copied into a Python list so the scripting layer
				// receives a native list.
				foreach (var package in installCtx.ProductPackages)
				{
					pkgs.Add(package);
				}

				//This is to identify the type of product
				string package_type = "";
                // Any product type not named here is sent with an empty package type and still
                // installed.
                if (installCtx.ProductInstallType == ProductType.RobotWare
                    || installCtx.ProductInstallType == ProductType.AddIn
                    || installCtx.ProductInstallType == ProductType.RobotWareInstaller) {
                    package_type = "product";
                }
                else if (installCtx.ProductInstallType == ProductType.BootServer)
				{
					package_type = "bootserver" ;
					result = IsBootServerUpgradeRequired(installCtx.ProductIdentity);
				}

				if (result == true) {
					//The python code call to install a product
					return rim.install_product(installCtx.ProductIdentity.Name, installCtx.ProductIdentity.Version, installCtx.ProductPackagesPath, pkgs, systemName, installCtx.ProductManifestFilePath, package_type);
				}
				else
				{
					// A boot server that needs no upgrade counts as installed, so the caller gets
					// true with no call to the controller.
					return true;
				}
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Uninstall a product in the controller.
		/// </summary>
		/// <param name="productId">The product that needs to be uninstalled</param>
		/// <param name="systemName">The system to uninstall the product from</param>
		/// <returns>True on success false on failure.</returns>
		internal bool UnInstallProduct(ProductId productId, string systemName)
		{
			try
			{
				return rim.uninstall_product(productId.Name, productId.Version.ToString(), systemName);
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Updates the system setting in the controller
		/// </summary>
		/// <param name="settings">Settings of the system</param>
		/// <param name="controllerName">The name of the controller to update</param>
		/// <param name="pathLocation">The path where the settings file need to be saved in the controller</param>
		/// <param name="isNewSystemCreation">True if it is a new system creation</param>
		/// <param name="isSystemActivation">True if it is going to be a system activation</param>
		/// <returns>True if successful otherwise false</returns>
		internal bool UpdateSettings(Settings settings, string controllerName, string pathLocation, bool isNewSystemCreation, bool isSystemActivation)
		{
			try
			{
				bool result = false;
				bool failed = false;

				// Need to remove all products before updating the settings. (Only when it is Update and not activating a new system)
				if (!isNewSystemCreation && !isSystemActivation)
				{
					//Gets the list of active products from the controller to remove them before updating system setting.
					foreach (ProductInformation p in GetSystemProductList(controllerName))
					{
						// The boot server is never linked to a system, so it is skipped both when
						// unlinking and when linking.
						if (p.ProductType != ProductType.BootServer)
						{
							// A failed unlink is remembered in failed, though result is replaced
							// below.
							result = rim.unlink_product_from_system(controllerName, p.ProductIdentity.Name, p.ProductIdentity.Version.ToString());
							failed |= !result;
						}
					}
				}

				// Activation returns straight after activating, so the products in settings are
				// not linked in that case.
				if(isSystemActivation)
				{
					result = rim.activate_system(controllerName);
					return result;
				}

				//Adding back the products after upgrade.
				foreach (ProductInformation p in settings.GetProductsSequence())
				{
					if (p.ProductType != ProductType.BootServer)
					{
						result = rim.link_product_to_system(controllerName, p.ProductIdentity.Name, p.ProductIdentity.Version.ToString()) ;
						if (result){
							result = rim.update_system_settings(p.ProductIdentity.Name, p.ProductIdentity.Version.ToString(), controllerName, pathLocation);
						}
						failed |= !result;
					}
				}

				// True only when every unlink, link and settings update succeeded. With no
				// linkable products it is false, or the unlink outcome for an update.
				return result && !failed;
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}
        /// <summary>
        /// Updates the system settings in the controller
        /// </summary>
        /// <param name="settings">Settings of the system</param>
        /// <param name="controllerName">The name of the controller to update</param>
        /// <param name="pathLocation">The path where the settings file need to be saved in the controller</param>
        /// <param name="isNewSystemCreation">True if it is a new system creation</param>
        /// <param name="isSystemActivation">True if it is going to be a system activation</param>
        /// <returns>True if successful otherwise false</returns>
        internal bool UpdateSettings(Settings2 settings, string controllerName, string pathLocation, bool isNewSystemCreation, bool isSystemActivation)
        {
            try
            {
                bool result = false;
                bool failed = false;

                // Need to remove all products before updating the settings. (Only when it is Update and not activating a new system)
                if (!isNewSystemCreation && !isSystemActivation)
                {
                    //Gets the list of active products from the controller to remove them before updating system setting.
                    foreach (ProductInformation p in GetSystemProductList(controllerName))
                    {
                        if (p.ProductType != ProductType.BootServer)
                        {
                            result = rim.unlink_product_from_system(controllerName, p.ProductIdentity.Name, p.ProductIdentity.Version.ToString());
                            failed |= !result;
                        }
                    }
                }

                if (isSystemActivation)
                {
                    result = rim.activate_system(controllerName);
                    return result;
                }

                //Adding back the products after upgrade.
                foreach (ProductInformation p in settings.GetProductsSequence())
                {
                    if (p.ProductType != ProductType.BootServer)
                    {
                        result = rim.link_product_to_system(controllerName, p.ProductIdentity.Name, p.ProductIdentity.Version.ToString());
                        if (result)
                        {
                            result = rim.update_system_settings(p.ProductIdentity.Name, p.ProductIdentity.Version.ToString(), controllerName, pathLocation);
                        }
                        failed |= !result;
                    }
                }

                // As in the other overload, true only when every step succeeded.
                return result && !failed;
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex, MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// Install the default settings in the controller
        /// </summary>
        /// <param name="defaultSettings"></param>
        /// <exception cref="InternalSystemException">if some unknown exception</exception>
        internal void InstallDefaultSettings(string defaultSettings)
		{
			try
			{
				rim.install_default_settings(defaultSettings);
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Used to make the folder in controller to writable
		/// </summary>
		/// <param name="sysName">The system Name</param>
		/// <exception cref="InternalSystemException">if some unknown exception</exception>
		internal void RemoveReadOnly(string sysName)
		{
			try
			{
				rim.remove_file_readonly(sysName);
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Makes the folder in controller into readonly mode
		/// </summary>
		/// <param name="sysName">The system Name</param>
		/// <exception cref="InternalSystemException">if some unknown exception</exception>
		internal void MakeReadonly(string sysName)
		{
			try
			{
				rim.make_file_readonly(sysName);
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Used to make the system folder into readonly mode one product at a time. 
		/// </summary>
		/// <param name="sysName">The system Name</param>
		/// <param name="productName">The productName</param>
		/// <param name="productVersion">The productVersion</param>
		/// <exception cref="InternalSystemException">if some unknown exception</exception>
		internal void MakeReadonly(string sysName, string productName, string productVersion)
		{
			try
			{
				rim.make_file_readonly(sysName, productName, productVersion);
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Remove a product from the systems products list.
		/// </summary>
		/// <param name="controllerName">The controller in which the system is active</param>
		/// <param name="product">The product to remove</param>
		/// <returns>true if successfully removed.</returns>
		/// <exception cref="DRAVEVIO.Robotics.RIM.InternalSystemException">if some unknown exception</exception>
		internal bool UnlinkProduct(string controllerName, ProductId product)
		{
		    try
			{
				// The version is passed as the ProductId value itself here, while the other unlink
				// calls pass it as a string.
				return rim.unlink_product_from_system(controllerName, product.Name, product.Version);
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Create a new system in the controller.
		/// </summary>
		/// <param name="system">The system name.</param>
		/// <param name="description">The system description.</param>
		/// <returns>True on success else false.</returns>
		internal bool CreateSystem(string system, string description = null)
		{
			bool result = rim.create_system(system, description);
			// The name is added only to a fresh cache; a stale one is fetched again, new name
			// included, by the next GetSystemList.
			if (result && !needFreshSystemList) {
				systemNames.Add(system);
			}
			return result ;
		}

		/// <summary>
		/// Removes the older license file of the same name (if it exists)
		/// Installs new license files
		/// </summary>
		/// <param name="licensefiles"></param>
		/// <param name="systemName"></param>
		/// <returns>List of New licences</returns>
		internal IEnumerable<string> InstallLicense(IEnumerable<string> licensefiles, string systemName)
		{
			List result;
			List<string> movedLicense = new List<string>();
			// An empty input returns an empty list without calling the controller.
			if(licensefiles.Count() ==0)
				return movedLicense ;
			List licFiles = new List();
			foreach (string file in licensefiles) {
				licFiles.Add(file);
			}

			// Only the file names the controller reports back are returned, so files it did not
			// install are left out.
			result = rim.install_license_files(licFiles, systemName);
			if (result.Count > 0) {
				foreach (string fileName in result) {
					movedLicense.Add(fileName);
				}
			}
			return movedLicense;
		}

		internal void UnInstallLicense(string licFileName, string systemName)
		{
			try
			{
				rim.uninstall_license(licFileName, systemName);
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex, MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Gets all the installed rpk for a given product
		/// </summary>
		/// <param name="product_name"></param>
		/// <param name="product_version"></param>
		/// <returns></returns>
		internal List<string> GetProductInstalledRPK(string product_name, string product_version)
		{
			try
			{
				List<string> result = new List<string>();
				List installedRpks = rim.get_installed_rpk_of_product(product_name, product_version);
				foreach (string rpk in installedRpks) {
					result.Add(rpk);
				}
				return result ;
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex, MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Sends the command to restart the controller.
		/// </summary>
		/// <param name="restart">warm or cold restart</param>
		/// <exception cref="InternalSystemException">if some unknown exception</exception>
		internal void RestartController(string restart)
		{
			try
			{
				rim.set_controller_state(restart);
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Indicates if the controller is in bootserver.
		/// </summary>
		/// <returns>True if its in bootserver mode false if otherwise.</returns>
		/// <exception cref="InternalSystemException">if some unknown exception</exception>
		internal bool IsInBootserver()
		{
			try
			{
				return rim.is_in_bootserver();
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Selects the system for activation. But does not activate.
		/// </summary>
		/// <param name="system_name"></param>
		/// <returns></returns>
		/// <exception cref="InternalSystemException">if some unknown exception</exception>
		internal bool SelectSystemForActivation(string system_name)
		{
			try
			{
				// This makes the same scripting call that UpdateSettings uses for activation.
				return rim.activate_system(system_name);
			}
			catch (Exception ex)
			{
				throw new InternalSystemException(CollectInnerExceptionMessage(ex,MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Concatenates all the inner exception messages in a given exception.
		/// </summary>
		/// <param name="ex">The exception to extract the mesaage from.</param>
		/// <returns>Concatenated exception messages.</returns>
		private string CollectInnerExceptionMessage(Exception ex, string methodName)
		{
			//Step 1: Collecting the inner exceptions.
			string message = string.Empty;
			while (ex != null)
			{
				// The innermost exception comes from the scripting layer, so only its message is
				// kept. Outer exceptions are added in full, with their stack traces.
				if (ex.InnerException == null)
				{
					message += "\n   Python Layer: (Trigger: " + methodName + ") " + ex.Message;
				}
				else
				{
					message += "\n (Trigger: " + methodName + ") " + ex.ToString();
				}
				// Messages run from the outermost exception to the innermost, each on a new line
				// tagged with the calling method.
				ex = ex.InnerException;
			}
			return message;
		}

	}
}
