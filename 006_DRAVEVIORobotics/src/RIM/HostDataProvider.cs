/*
 * Wraps a Python install-manager object and exposes controller and product operations to the rest
 * of the library. It uses an IronPython engine and scope taken from PythonRuntime. CreateInstance
 * must run first, because it builds the Python object that every later call goes through. Python
 * lists, tuples and dictionaries that come back are converted into SystemInfo, ProductId and
 * ProductInformation objects, and controller details and product manifests are cached in the
 * instance. Most methods catch any failure and rethrow it as InternalSystemException, with text
 * built by CollectInnerExceptionMessage.
 */
using IronPython.Runtime;
using List = IronPython.Runtime.PythonList;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Each instance holds its own Python object and its own caches, so controller details cached
    /// by one instance are not visible to another; only the product semaphore is shared.
    /// </summary>
    internal class HostDataProvider
    {
        // IronPython based communication provider between client application 
        // and RIM library

        Dictionary<string, SystemInfo> systemsInfo =
           new Dictionary<string, SystemInfo>();
        /// <summary>
        /// Cache of ProductInformation objects built from manifest files and matched by
        /// ProductManifestFilePath; GetInstalledProducts appends to it and nothing removes entries.
        /// List&lt;T&gt; is the generic .NET list here, because the List alias at the top names
        /// only the non-generic PythonList.
        /// </summary>
        List<ProductInformation> _allProductInfoList =
            new List<ProductInformation>();
        /// <summary>
        /// Static with a count of one, so it acts as a lock that serializes GetInstalledProducts
        /// across every instance of this class.
        /// </summary>
        static SemaphoreSlim _updateProducts = new SemaphoreSlim(1);

        // Python objects
        private dynamic pyEngine, pyScope;
        /// <summary>
        /// Set by CreateInstance and null until then; any method call made through a null dynamic
        /// fails at runtime binding.
        /// </summary>
        private dynamic rim;
        private PythonRuntime _pyRuntime;


        /// <summary>
        /// Only picks up the engine and scope from PythonRuntime.Instance(); no Python object is
        /// created here, so CreateInstance must follow before the other methods are used.
        /// </summary>
        public HostDataProvider()
        {
            _pyRuntime = PythonRuntime.Instance();
            pyEngine = _pyRuntime.Engine;
            pyScope = _pyRuntime.Scope;
        }

        internal void CreateInstance(string ControllerPath, string ProductPath,
            string DatabasePath)
        {
            // Calls the RobInstallManagerInterface callable from the Python scope with the three
            // paths as positional arguments, in this order.
            this.rim = pyEngine.Operations.Invoke(pyScope.GetVariable("RobInstallManagerInterface"),
                new object[] { ControllerPath, ProductPath, DatabasePath });

            // A null result from Python is treated as a failed setup; errors thrown by the Python
            // call itself are not wrapped here, unlike in most methods.
            if (rim == null)
            {
                throw new ConnectionFailedException("Virtual Controller Enviornment Creation failed");
            }

        }

        internal SystemInfo GetControllerInfo(string systemName)
        {
            // Gather controller information from DB
            try
            {
                // Blank names return null rather than throwing, so callers must check the result.
                if (String.IsNullOrWhiteSpace(systemName))
                {
                    return null;
                }
                var systemInfo = new SystemInfo();

                //-- Check Existing Cache Info --//
                if (systemsInfo.ContainsKey(systemName))
                {
                    // Cached entries are returned as they are, including entries made by the
                    // three-argument overload, so a name cached there first never gets its
                    // database details from this method.
                    return systemsInfo[systemName];
                }

                //-- Read Info from Controller --//

                List<string> expectedAttributes = new List<string> { "name" , "last-modified-date",
                    "creation-date", "id","desc"};


                // The cast expects get_system_details to return a PythonList of tuples, each read
                // by index as (key, value); keys outside expectedAttributes are skipped. Example:
                // ("desc", "") leaves Description unset, and ("owner", "x") is ignored.
                foreach (PythonTuple asset in (List)rim.get_system_details(systemName))
                {

                    //--System Existence check--//
                    if (expectedAttributes.IndexOf(asset[0].ToString()) >= 0)
                    {
                        if (asset[0].ToString() == "desc")
                        {
                            if (!string.IsNullOrWhiteSpace(asset[1].ToString()))
                            {
                                systemInfo.Description = asset[1].ToString();
                            }
                        }
                        else if (asset[0].ToString() == "last-modified-date")
                        {
                            if (!string.IsNullOrWhiteSpace(asset[1].ToString()))
                            {
                                // A date string that Convert.ToDateTime cannot parse throws
                                // FormatException, which the catch turns into
                                // InternalSystemException, and the system is then not cached.
                                systemInfo.LastModifiedTime = Convert.ToDateTime(
                                        asset[1].ToString(),
                                        CultureInfo.CreateSpecificCulture(""));
                            }
                        }
                        else if (asset[0].ToString() == "name")
                        {
                            if (!string.IsNullOrWhiteSpace(asset[1].ToString()))
                            {
                                systemInfo.Name = asset[1].ToString();
                            }
                        }
                        else if (asset[0].ToString() == "creation-date")
                        {
                            if (!string.IsNullOrWhiteSpace(asset[1].ToString()))
                            {
                                systemInfo.CreationTime = Convert.ToDateTime(
                                        asset[1].ToString(),
                                        CultureInfo.CreateSpecificCulture(""));
                            }
                        }
                        else if (asset[0].ToString() == "id")
                        {
                            if (!string.IsNullOrWhiteSpace(asset[1].ToString()))
                            {
                                systemInfo.Id = asset[1].ToString();
                            }
                        }
                    }
                }

                // The entry is added only after the whole loop succeeds, so a failure part way
                // leaves no partial entry; the ContainsKey check above keeps Add from meeting a
                // duplicate key.
                systemsInfo.Add(systemName, systemInfo);

                return systemInfo;
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// This API is only for VC . Used when client wants to make an informed guess on the system locations on controller to avoid duplication on  VC .
        /// System information values are not retrieved from DB .
        /// </summary>
        /// <param name="systemName">System Name needs to be sent.</param>
        /// <param name="sysxmlPath">System xml folder path to be sent.</param>
        /// <param name="settingsPath">Settings folder path required (optional).</param>
        /// <returns>SystemInfo Structure without the basic details (creationtime,id, lastmodifiedtime and Description)</returns>
        internal SystemInfo GetControllerInfo(string systemName, string sysxmlPath, string settingsPath)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(systemName))
                {
                    return null;
                }
                var systemInfo = new SystemInfo();

                //-- Check Existing Cache Info --//
                if (systemsInfo.ContainsKey(systemName))
                {
                    // The cached entry is returned even when sysxmlPath or settingsPath differ
                    // from the stored ones, so new paths for a name that is already cached are
                    // ignored.
                    return systemsInfo[systemName];
                }

                // The database fields are set to null and Name is copied from the argument, so the
                // record holds only what the caller passed in.
                systemInfo.CreationTime = null;
                systemInfo.Description = null;
                systemInfo.Id = null;
                systemInfo.LastModifiedTime = null;
                systemInfo.Name = systemName;
                systemInfo.SystemXMLPath = sysxmlPath;
                systemInfo.SettingsPath = settingsPath;

                systemsInfo.Add(systemName, systemInfo);

                return systemInfo;
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        internal bool InstallProduct(InstallProductContext installCtx,
            string systemName)
        {
            try
            {

                // Copies the packages into a PythonList so that install_product receives a native
                // Python list.
                List packages = new List();
                foreach (var package in installCtx.ProductPackages)
                {
                    packages.Add(package);
                }

                string xmlType = "product";

                // This check runs after the copy; the InternalSystemException it throws is caught
                // below and wrapped again, so its message also passes through
                // CollectInnerExceptionMessage.
                if (installCtx.ProductInstallType == ProductType.BootServer)
                {
                    throw new InternalSystemException("BootServer Installation not valid for VC");
                }

                // The arguments are positional and must follow the Python signature's order, and
                // xmlType is always "product". The dynamic result is converted to bool on return,
                // so a result that cannot convert fails inside the try and is wrapped.
                var result = rim.install_product(installCtx.ProductIdentity.Name,
                    installCtx.ProductIdentity.Version,
                    installCtx.ProductPackagesPath,
                    packages, systemName,
                    installCtx.ProductManifestFilePath, xmlType);
                return result;

            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }


        internal int GetInstallationStatus()
        {
            // No try block here, so Python or binding errors reach the caller unwrapped; the
            // status is whatever integer the Python side reports.
            return rim.get_installation_status();
        }

        internal bool UnInstallProduct(ProductId productIdentity,
            string systemName)
        {
            try
            {
                // Name and Version must both be non-empty; the ArgumentException is wrapped by the
                // catch like any other failure.
                if (string.IsNullOrEmpty(productIdentity.Name) ||
                    string.IsNullOrEmpty(productIdentity.Version))
                {
                    throw new ArgumentException("Given Product is invalid");
                }
                var result = rim.uninstall_product(productIdentity.Name,
                        productIdentity.Version.ToString(), systemName);
                return result;

            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        internal bool CreateVCController(string controllerName, string systemDescription)
        {
            try
            {
                // The existence check runs before create_system, so an existing controller is
                // reported as ControllerAlreadyExistException.
                if (rim.system_exists(controllerName))
                {
                    throw new ControllerAlreadyExistException("Controller already exists");
                }
                var result = rim.create_system(controllerName, systemDescription);
                return result;
            }
            catch (ControllerAlreadyExistException ex)
            {
                // This catch comes before the general one so that callers can still tell an
                // existing controller apart; only the message is rebuilt.
                throw new ControllerAlreadyExistException(CollectInnerExceptionMessage(ex,
                  System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        internal bool UpdateSettings(ICollection<ProductId> products, string ctrlName, string location)
        {
            try
            {
                // result holds the outcome of the last Python call, while allUpdated gathers the
                // outcomes across all products.
                bool result = false;
                bool allUpdated = true;

                // 1. Clear all Product System links
                // ------------------------------------------
                foreach (var product in GetSystemProductList(ctrlName))
                {
                    // Every link the controller currently reports is removed first, so products
                    // missing from the new collection end up unlinked. GetSystemProductList throws
                    // a wrapped exception if the controller does not exist.
                    result = rim.unlink_product_from_system(ctrlName,
                        product.Name, product.Version.ToString());
                }

                // 3. Relink RobSys and the new required products for the config
                // ------------------------------------------
                foreach (var product in products)
                {
                    // Version is passed here as the ProductId value, while the unlink and update
                    // calls pass Version.ToString().
                    result = rim.link_product_to_system(ctrlName, product.Name,
                        product.Version);

                    // Settings are updated only for a product whose link succeeded. The value
                    // returned is true only when every product was linked and updated. An empty
                    // collection returns false.
                    if (result)
                    {
                        // 4. Update System info such as LID, products, device files, settings files

                        result = rim.update_system_settings(product.Name,
                            product.Version.ToString(), ctrlName, location);
                    }
                    // Example: with products A and B, where A links and updates but B fails to
                    // link, allUpdated goes from true to false, so the method returns false while
                    // A stays linked and updated.
                    allUpdated = allUpdated && result;
                }

                return result && allUpdated;
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        internal List<ProductId> GetSystemProductList(string system_name)
        {
            try
            {
                // Asks Python whether the system exists before listing, whereas
                // GetActivatedProducts checks only the local cache.
                if (rim.system_exists(system_name))
                {
                    List pyList = rim.get_system_product_list(system_name);
                    List<ProductId> result = new List<ProductId>();
                    // Each entry must be a PythonDictionary with "name" and "version" keys; a
                    // missing key throws and is wrapped by the catch.
                    foreach (PythonDictionary product in pyList)
                    {
                        var productId = new ProductId(product["name"].ToString(),
                            product["version"].ToString());
                        result.Add(productId);
                    }
                    return result;
                }
                else
                {
                    // Thrown inside the try, so callers receive it wrapped in
                    // InternalSystemException with this text in the message.
                    throw new ControllerDoesNotExistException("System Doesn't exists");
                }

            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        internal List<ProductId> GetActivatedProducts(String systemName)
        {
            try
            {
                // Existence is judged from the systemsInfo cache, so a system counts only after
                // GetControllerInfo has cached it in this instance; otherwise the wrapped
                // ControllerDoesNotExistException is thrown.
                if (systemsInfo.ContainsKey(systemName))
                {
                    List pyList = rim.get_system_product_list(systemName);
                    List<ProductId> result = new List<ProductId>();
                    foreach (PythonDictionary product in pyList)
                    {
                        var productId = new ProductId(product["name"].ToString(),
                            product["version"].ToString());
                        result.Add(productId);
                    }
                    return result;
                }
                else
                {
                    throw new ControllerDoesNotExistException(
                        "system doesn't exists");
                }
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        internal List<ProductInformation> GetInstalledProducts(String systemName)
        {
            try
            {
                // Only one caller at a time may run this loop, because it reads and appends to the
                // _allProductInfoList cache of this controller. The matching
                // Release sits in finally, so the semaphore is freed even when the Python call or
                // the manifest read throws.
                _updateProducts.Wait();

                // Each dictionary must carry a non-blank "name" and "version"; one blank value
                // aborts the whole call and discards the products collected so far.
                List pyList = rim.get_installed_products(systemName);
                PythonDictionary productDetails;
                List<ProductInformation> result = new List<
                    ProductInformation>();
                foreach (PythonDictionary product in pyList)
                {
                    if (!String.IsNullOrWhiteSpace(product["version"].ToString()) &&
                       !String.IsNullOrWhiteSpace(product["name"].ToString()))
                    {

                        productDetails = GetProductInformation(
                            product["name"].ToString(), product["version"].ToString());
                        // Builds the key matched against the cache: "D:\prod" and "m.xml" give
                        // "D:\prod\m.xml".
                        string mfLocation = Path.Combine(productDetails["manifest_location"].ToString(),
                            productDetails["manifest_file"].ToString());
                        ProductInformation activeProduct = null;
                        // Linear search by manifest path; a cached entry is reused as it is and
                        // keeps the ProductIdentity and install path it got when first created.
                        foreach (var knownProduct in _allProductInfoList)
                        {
                            if (knownProduct.ProductManifestFilePath == mfLocation)
                            {
                                activeProduct = knownProduct;
                                break;
                            }
                        }

                        // A new entry is created and cached only when the manifest file exists; if
                        // it does not, the product is left out of the result with no error.
                        if (activeProduct == null && File.Exists(mfLocation))
                        {
                            activeProduct = new ProductInformation(mfLocation);

                            activeProduct.ProductIdentity = new ProductId(
                                product["name"].ToString(),
                                product["version"].ToString());
                            activeProduct.ProductInstallationPath =
                                productDetails["installed_path"].ToString();
                            _allProductInfoList.Add(activeProduct);
                        } 
                        
                        // if activeProduct is not null then it means manifest is available in a  location.
                        if (activeProduct!=null)
                        {
                            result.Add(activeProduct);
                        }

                    }
                    else
                    {
                        throw new ArgumentException(
                            "Product name or version information from" +
                            " controller is null or whitespace");
                    }

                }
                return result;
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
            finally
            {
                _updateProducts.Release();
            }

        }

        private PythonDictionary GetProductInformation(string productName,
            string productVersion)
        {
            try
            {
                // The Python dictionary is returned unchanged; GetInstalledProducts reads its
                // "manifest_location", "manifest_file" and "installed_path" keys.
                var productInfo =
                    rim.get_product_info(productName, productVersion);
                return productInfo;
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        internal bool UpdateProductManifest(InstallProductContext installctx, string systemName)
        {
            try
            {
                // The Python call takes the manifest's file name and folder separately:
                // "C:\pkg\m.xml" splits into "m.xml" and "C:\pkg".
                string fileName = Path.GetFileName(installctx.ProductManifestFilePath);
                string fileLocation = Path.GetDirectoryName(installctx.ProductManifestFilePath);
                rim.update_product_manifest(installctx.ProductIdentity.Name,
                    installctx.ProductIdentity.Version.ToString(),
                    fileName, fileLocation, systemName);
                // True is returned whenever the Python call does not throw; its return value is
                // not read.
                return true;
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        internal bool UpdateVirtualLicense(InstallProductContext installctx, string vLicensePath)
        {
            try
            {
                // Splits the license path the same way as UpdateProductManifest; no system name is
                // passed, so the Python side gets only the product name and version to identify
                // the target.
                string fileName = Path.GetFileName(vLicensePath);
                string fileLocation = Path.GetDirectoryName(vLicensePath);
                rim.add_virtual_license(installctx.ProductIdentity.Name,
                    installctx.ProductIdentity.Version.ToString(),
                    fileName, fileLocation);
                return true;
            }
            catch (Exception ex)
            {
                throw new InternalSystemException(CollectInnerExceptionMessage(ex,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        private string CollectInnerExceptionMessage(Exception ex, string methodName)
        {
            // Walks the exception chain from the outer exception to the innermost, adding one
            // segment per level.
            string exception = string.Empty;
            while (ex != null)
            {
                // Example: a wrapper with one inner exception gives two segments. The first is the
                // wrapper's full ToString, which already includes the inner exception's details;
                // the second is a "Python Layer" line with only the innermost Message.
                if (ex.InnerException == null)
                {
                    exception =
                        exception + "\n   Python Layer: (Trigger: " + methodName + ") " + ex.Message;
                }
                else
                {
                    exception = exception +
                            "\n (Trigger: " + methodName + ") " + ex.ToString();
                }
                ex = ex.InnerException;
            }
            return exception;
        }

        internal bool RenameSystem(string newName, string oldName)
        {
            // The new name comes first, then the old one. There is no try block, and the
            // systemsInfo cache is not touched.
            bool result = rim.rename_system(newName, oldName);
            return result;
        }
    }
}
