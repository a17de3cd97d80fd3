/*
 * Keeps the product and license choices for one controller system in memory, next to its
 * SystemInfo and chosen settings. AddProduct and AddLicense throw on name clashes. Adding a
 * RobotWare product that has a payload folder also pulls the boot server manifest from that folder
 * into the product list. RemoveProduct and RemoveLicense drop an item and record it once in
 * removeProductsList or removeLicensesList, which other code in the assembly can read. Two systems
 * are equal when their names match ignoring case, and ControllerSystem2 repeats the same logic
 * against Settings2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Globalization;

namespace DRAVEVIO.Robotics.RIM
{
    public class ControllerSystem
    {
        SystemInfo info;
        /// <summary>
        /// Null until SelectedSettings is assigned, and GetProductsInSequence reads it, so that
        /// property must be set first.
        /// </summary>
        Settings settings;
        List<ProductInformation> products = new List<ProductInformation>();
        /// <summary>
        /// Products taken out by RemoveProduct, each recorded once. It is internal so other code in
        /// the assembly can read it. A boot server dropped along with RobotWare is not recorded
        /// here.
        /// </summary>
        internal List<ProductInformation> removeProductsList = new List<ProductInformation>();
        List<LicenseInformation> licenses = new List<LicenseInformation>();
        /// <summary>
        /// Licenses taken out by RemoveLicense, each recorded once.
        /// </summary>
        internal List<LicenseInformation> removeLicensesList = new List<LicenseInformation>();


        public ControllerSystem(string name, string description)
        {
            this.info = new SystemInfo(name, description);
        }
        public ControllerSystem(string name, string description, DateTime creationTime, DateTime lastModifiedTime, string id)
        {
            this.info = new SystemInfo(name, description, creationTime, lastModifiedTime, id);
        }
        public ControllerSystem(string name, string description, DateTime creationTime, DateTime lastModifiedTime, string id, string sysXMlPath, string settingsPath)
        {
            this.info = new SystemInfo(name, description, creationTime, lastModifiedTime, id, sysXMlPath, settingsPath);
        }
        public ControllerSystem(SystemInfo sysInfo)
        {
            this.info = sysInfo;
        }

        public SystemInfo Information
        {
            get
            {
                return info;
            }
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so it shows later adds and removes.
        /// Calling AddProduct or RemoveProduct while enumerating it makes the enumerator throw
        /// InvalidOperationException.
        /// </summary>
        public IEnumerable<ProductInformation> GetProducts()    //Returns Products List
        {
            return products;
        }

        /// <summary>
        /// Delegates to the Settings object. If SelectedSettings has not been set, this throws
        /// NullReferenceException.
        /// </summary>
        public IEnumerable<ProductInformation> GetProductsInSequence()  //Returns Order of Products i.e., Sequence
        {
            return settings.GetProductsSequence();
        }

        /// <summary>
        /// Rejects a product whose type and name, ignoring case, match one already held, and
        /// reports the held product's name and version. For RobotWare with a payload folder, it
        /// needs at least one .rmf manifest there and replaces any held boot server with the first
        /// manifest whose parsed name is bootserver. The product itself is appended last, so that
        /// boot server sits before it.
        /// </summary>
        public void AddProduct(ProductInformation product)  //product's --> in Collection Products (generic Collection)
        {
            foreach (ProductInformation info in products)
            {
                // Names are lowered with the invariant culture so the match does not depend on the
                // user's locale. A product with the same name but a different ProductType passes
                // this check.
                if (info.ProductType == product.ProductType && info.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture))
                {
                    throw new ProductAlreadyExistException("product " + info.ProductIdentity.Name + "_" + info.ProductIdentity.Version + "is Already added");
                }
            }
            // Only the name decides this special case, and a null payload path skips it.
            if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware" && product.ProductPayloadPath != null)
            {
                DirectoryInfo di = new DirectoryInfo(product.ProductPayloadPath);
                // GetFiles with a pattern searches only the top directory, so manifests in
                // subfolders are not found.
                FileInfo[] rmfFiles = di.GetFiles("*.rmf");
                if (rmfFiles.Count() == 0)
                {
                    throw new InvalidProductDistributionException("Given RobotWare Distribution does not have any product manifest files");
                }
                // This loop has no break, so if several boot servers are held, the last one found
                // is the one replaced.
                ProductInformation bootServer = null;
                foreach (ProductInformation info in products)
                {
                    if (info.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver")
                        bootServer = info;
                }
                foreach (FileInfo dirFile in rmfFiles)
                {
                    // Every manifest is parsed in turn until one names the boot server, so all
                    // manifests before it are read too.
                    ProductInformation manifestProduct = new ProductInformation(dirFile.FullName);
                    if (manifestProduct.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver")
                    {
                        if (bootServer != null)
                        {
                            products.Remove(bootServer);
                        }
                        products.Add(manifestProduct);
                        break;
                    }
                }
            }
            // Contains goes through ProductInformation equality, so an equal product is not added
            // twice.
            if (!products.Contains(product))
            {
                products.Add(product);
            }
        }

        /// <summary>
        /// Removes the product if it is held and records it once in removeProductsList. Re-adding
        /// it later does not take it out of that list. The RobotWare step runs even when the
        /// product was not held: it drops the first held boot server and does not record it.
        /// </summary>
        public void RemoveProduct(ProductInformation product)   //product --> in Collection Products (generic)
        {
            if (products.Contains(product))
            {
                products.Remove(product);
                if (!removeProductsList.Contains(product))
                {
                    removeProductsList.Add(product);
                }
            }
            if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware")
            {
                ProductInformation bootServer = null;
                foreach (ProductInformation info in products)
                {
                    if (info.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver")
                    {
                        bootServer = info;
                        break;
                    }
                }
                if (bootServer != null)
                {
                    products.Remove(bootServer);
                }
            }
        }

        public IEnumerable<LicenseInformation> GetLicenses()  //returns License List
        {
            return licenses;
        }

        /// <summary>
        /// Does nothing if an equal license, by LicenseInformation.Equals, is already held.
        /// Otherwise each held license is checked in turn: a matching file name, ignoring case,
        /// throws SameNameLicensealreadyAdded. ValidateLicense also runs once per held license, so
        /// with an empty list it is not called before the license is added.
        /// </summary>
        public void AddLicense(LicenseInformation license)  //license --> in Collection Licenses (generic Collection)
        {
            if (!licenses.Contains(license))
            {
                foreach (LicenseInformation info in licenses)
                {
                    // A null file name on either side skips the name comparison for that pair, but
                    // not the ValidateLicense call after it.
                    if (license.LicenseFileName != null && info.LicenseFileName != null)
                    {
                        if (info.LicenseFileName.ToLower(CultureInfo.InvariantCulture) == license.LicenseFileName.ToLower(CultureInfo.InvariantCulture))
                        {
                            throw new SameNameLicensealreadyAdded("Rename the license file " + license.LicenseFileName + " name which is already added, and then try to add the renamed license file");
                        }
                    }
                    RobInstallManagerUtility.ValidateLicense(license, licenses);
                }
                licenses.Add(license);
            }
        }

        /// <summary>
        /// Licenses that are not held are ignored. A removed one is recorded once in
        /// removeLicensesList, even if it is removed, re-added and removed again.
        /// </summary>
        public void RemoveLicense(LicenseInformation license)    //license removed from the collection Licenses
        {
            if (licenses.Contains(license))
            {
                licenses.Remove(license);
                if (!removeLicensesList.Contains(license))
                {
                    removeLicensesList.Add(license);
                }
            }
        }

        
        public Settings SelectedSettings
        {
            set
            {
                settings = value;
            }
            get
            {
                return settings;
            }
        }

        /// <summary>
        /// Equal when the other object has the same runtime type and its system name matches
        /// ignoring case, e.g. "Cell1" and "CELL1". Products, licenses and settings are not
        /// compared. It throws if either Information or its Name is null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            ControllerSystem sys = (ControllerSystem)obj;
            if (this.Information.Name.ToLower(CultureInfo.InvariantCulture) == sys.Information.Name.ToLower(CultureInfo.InvariantCulture))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.Information.Name.GetHashCode() ^ this.Information.Name.GetHashCode();
        }
    }

    /// <summary>
    /// Same behaviour as ControllerSystem, but bound to Settings2 and without the overload that
    /// takes XML and settings paths. AddProduct and GetHashCode differ as noted on them.
    /// </summary>
    public class ControllerSystem2
    {
        SystemInfo info;
        /// <summary>
        /// Null until SelectedSettings2 is assigned, and GetProductsInSequence needs it.
        /// </summary>
        Settings2 settings;
        List<ProductInformation> products = new List<ProductInformation>();
        internal List<ProductInformation> removeProductsList = new List<ProductInformation>();
        List<LicenseInformation> licenses = new List<LicenseInformation>();
        internal List<LicenseInformation> removeLicensesList = new List<LicenseInformation>();


        public ControllerSystem2(string name, string description)
        {
            this.info = new SystemInfo(name, description);
        }
        public ControllerSystem2(string name, string description, DateTime creationTime, DateTime lastModifiedTime, string id)
        {
            this.info = new SystemInfo(name, description, creationTime, lastModifiedTime, id);
        }
        public ControllerSystem2(SystemInfo sysInfo)
        {
            this.info = sysInfo;
        }

        public SystemInfo Information
        {
            get
            {
                return info;
            }
        }

        public IEnumerable<ProductInformation> GetProducts()    //Returns Products List
        {
            return products;
        }

        public IEnumerable<ProductInformation> GetProductsInSequence()  //Returns Order of Products i.e., Sequence
        {
            return settings.GetProductsSequence();
        }

        /// <summary>
        /// Unlike ControllerSystem, it finds the boot server manifest by file name prefix instead
        /// of parsing each manifest. It takes the first held boot server through Find, and inserts
        /// the new one at index 0 so it leads the whole list.
        /// </summary>
        public void AddProduct(ProductInformation product)  //product --> in Collection Products (generic Collection)
        {
            foreach (ProductInformation info in products)
            {
                if (info.ProductType == product.ProductType && info.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture))
                {
                    throw new ProductAlreadyExistException("Product " + info.ProductIdentity.Name + "_" + info.ProductIdentity.Version + " added already.");
                }
            }
            if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware" && product.ProductPayloadPath != null)
            {
                DirectoryInfo di = new DirectoryInfo(product.ProductPayloadPath);
                FileInfo[] rmfFiles = di.GetFiles("*.rmf");
                if (rmfFiles.Count() == 0)
                {
                    throw new InvalidProductDistributionException("No product manifest files in the product location");
                }
                ProductInformation bootServer = products.Find(p => p.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver");                
                // Compared with the lowered file name through StartsWith, so any .rmf file whose
                // name begins with this text qualifies, whatever follows it. Only the first match
                // is used.
                string bootServerManifest = "dravevio.robotics.robotware.bootserver";
                foreach (FileInfo dirFile in rmfFiles)
                {
                    if (dirFile.Name.ToLower(CultureInfo.InvariantCulture).StartsWith(bootServerManifest))
                    {
                        if (bootServer != null)
                            products.Remove(bootServer);

                        // Only the matching manifest is parsed. Index 0 puts the boot server ahead
                        // of every other product, including the RobotWare product appended below.
                        products.Insert(0, new ProductInformation(dirFile.FullName));                                              
                        break;
                    }
                }
            }
            if (!products.Contains(product))
            {
                products.Add(product);
            }
        }

        /// <summary>
        /// Same removal and boot server rule as ControllerSystem.RemoveProduct: the dropped boot
        /// server is not recorded in removeProductsList.
        /// </summary>
        public void RemoveProduct(ProductInformation product)   //product --> in Collection Products (generic)
        {
            if (products.Contains(product))
            {
                products.Remove(product);
                if (!removeProductsList.Contains(product))
                {
                    removeProductsList.Add(product);
                }
            }
            if (product.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "robotware")
            {
                ProductInformation bootServer = null;
                foreach (ProductInformation info in products)
                {
                    if (info.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) == "bootserver")
                    {
                        bootServer = info;
                        break;
                    }
                }
                if (bootServer != null)
                {
                    products.Remove(bootServer);
                }
            }
        }

        public IEnumerable<LicenseInformation> GetLicenses()  //returns License List
        {
            return licenses;
        }

        /// <summary>
        /// Same rules as ControllerSystem.AddLicense, including ValidateLicense running once per
        /// held license.
        /// </summary>
        public void AddLicense(LicenseInformation license)  //license --> in Collection Licenses (generic Collection)
        {
            if (!licenses.Contains(license))
            {
                foreach (LicenseInformation info in licenses)
                {
                    if (license.LicenseFileName != null && info.LicenseFileName != null)
                    {
                        if (info.LicenseFileName.ToLower(CultureInfo.InvariantCulture) == license.LicenseFileName.ToLower(CultureInfo.InvariantCulture))
                        {
                            throw new SameNameLicensealreadyAdded("Rename the license file " + license.LicenseFileName + " name which is already added, and then try to add the renamed license file");
                        }
                    }
                    RobInstallManagerUtility.ValidateLicense(license, licenses);
                }
                licenses.Add(license);
            }
        }

        public void RemoveLicense(LicenseInformation license)    //license removed from the collection Licenses
        {
            if (licenses.Contains(license))
            {
                licenses.Remove(license);
                if (!removeLicensesList.Contains(license))
                {
                    removeLicensesList.Add(license);
                }
            }
        }

      
        public Settings2 SelectedSettings2
        {
            set
            {
                settings = value;
            }
            get
            {
                return settings;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            ControllerSystem2 sys = (ControllerSystem2)obj;
            // Equality ignores case, and so does GetHashCode.
            if (this.Information.Name.ToLower(CultureInfo.InvariantCulture) == sys.Information.Name.ToLower(CultureInfo.InvariantCulture))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Hashes the lowered name, so "Cell1" and "cell1" both hash as "cell1".
        /// </summary>
        public override int GetHashCode()
        {
            return this.Information.Name.ToLower(CultureInfo.InvariantCulture).GetHashCode();
        }
    }
}
