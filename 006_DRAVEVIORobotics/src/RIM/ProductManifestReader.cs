/*
 * Reads a product manifest through the OptionManager reader and copies the result into this
 * assembly's own model: product information, categories, features and robot packages grouped by
 * feature. Two static factories build a reader, one from a file path and one from a MemoryStream,
 * and each keeps the OptionManager reader in pmfReader so that GetDependency and GetConflicts can
 * query its rules later. The path factory builds ProductInformation through its path constructor,
 * while the stream factory fills it field by field, so the two paths differ in small ways. Any
 * exception thrown inside a factory is rethrown as ProductManifestReaderException carrying only
 * the original message. Dependency, Conflict and FeatureData are plain holders that the reader
 * returns or fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

using OM = OptionManager;

namespace DRAVEVIO.Robotics.RIM
{
   /// <summary>
   /// This class represents the dependency.
   /// </summary>
   public class Dependency
   {
      /// <summary>
      /// Feature identity.
      /// </summary>
      /// <value>Feature identity.</value>
      public string FeatureId { get; set; }
      /// <summary>
      /// Collection of AND dependency features.
      /// </summary>
      /// <value>Collection of AND dependency features.</value>
      public ICollection<string> DependencyAndFeatures { get; internal set; }
      /// <summary>
      /// Collection of OR dependency features.
      /// </summary>
      /// <value>Collection of OR dependency features.</value>
      public ICollection<string> DependencyORFeatures { get; internal set; }

      /// <summary>
      /// Constructor for dependency class.
      /// </summary>
      public Dependency()
      {
         // Both lists start empty so a new Dependency can be used without null checks;
         // GetDependency replaces them with the collections taken from the OptionManager
         // dependency.
         DependencyAndFeatures = new List<string>();
         DependencyORFeatures = new List<string>();
      }
   }

   /// <summary>
   /// This class represents the conflicts.
   /// </summary>
   public class Conflict
   {
      /// <summary>
      /// Feature identity.
      /// </summary>
      /// <value>Feature identity.</value>
      public string FeatureId { get; internal set; }
      /// <summary>
      /// Conflict features.
      /// </summary>
      /// <value>Conflict features.</value>
      public ICollection<string> ConflictFeatures { get; internal set; }

      /// <summary>
      /// Constructor for conflict class.
      /// </summary>
      public Conflict()
      {
         // Starts empty; GetConflicts replaces it with the collection taken from the OptionManager
         // conflict.
         ConflictFeatures = new List<string>();
      }
   }

   /// <summary>
   /// This class represents the feature data.
   /// </summary>
   public sealed class FeatureData
   {
      /// <summary>
      /// Feature Identity.
      /// </summary>
      /// <value>Feature Identity.</value>
      public string Id { get; internal set; }
      /// <summary>
      /// Feature value.
      /// </summary>
      /// <value>Feature value.</value>
      public string Key { get; internal set; }
   }

   /// <summary>
   /// This class represents the product manifest reader.
   /// </summary>
   public class ProductManifestReader
   {
      /// <summary>
      /// Set by both factories before they return. Because the constructor is private, every reader
      /// a caller gets has this filled.
      /// </summary>
      private ProductInformation productInfo;
      /// <summary>
      /// ProductInformation.
      /// </summary>
      /// <value>Product Information.</value>
      public ProductInformation ProductInfo { get { return productInfo; } }

      /// <summary>
      /// Filled once by a factory and exposed only as an enumeration.
      /// </summary>
      private List<CategoryInformation> categoriesInfo = new List<CategoryInformation>();
      /// <summary>
      /// Category Information.
      /// </summary>
      /// <value>Category Information.</value>
      public IEnumerable<CategoryInformation> CategoriesInfo { get { return categoriesInfo; } }

      /// <summary>
      /// Filled once by a factory in manifest order; GetFeatureInformation searches this list.
      /// </summary>
      private List<FeatureInformation> featuresInfo = new List<FeatureInformation>();
      /// <summary>
      /// Feature Information.
      /// </summary>
      /// <value>Feature Information.</value>
      public IEnumerable<FeatureInformation> FeaturesInfo { get { return featuresInfo; } }

      /// <summary>
      /// Keys are feature ids, or a package digest when the path factory meets a package without a
      /// feature id. Each value holds every package listed for that key.
      /// </summary>
      private RobotPackageInformation packageInfo = new RobotPackageInformation();
      /// <summary>
      /// Robot Package Information.
      /// </summary>
      /// <value>Robot Package Information.</value>
      public RobotPackageInformation PackageInfo { get { return packageInfo; } }

      /// <summary>
      /// Kept after construction because the rule lookups in GetDependency and GetConflicts go back
      /// to it.
      /// </summary>
      private OM.ProductManifestReader pmfReader;

      /// <summary>
      /// Private so that instances come only from the two factories, which fill all the fields.
      /// </summary>
      private ProductManifestReader()
      {
      }

      /// <summary>
      /// This method returns the ProductManifestReader object constructed with the information from the given Product Manifest File (file path).
      /// </summary>
      /// <param name="productManifestFilePath">Product Manifest File Path.</param>
      /// <returns>product manifest reader object.</returns>
      public static ProductManifestReader ProductManifestFileReader(string productManifestFilePath)
      {
         // Everything below is wrapped, so callers see ProductManifestReaderException with the
         // inner message and not the original exception type.
         try
         {
            ProductManifestReader productManifestReader = new ProductManifestReader();

            // The OptionManager reader parses the file first; the ProductInformation constructor
            // on the next line opens the same file again on its own.
            productManifestReader.pmfReader = OM.ProductManifestReader.ProductManifestFileReader(productManifestFilePath);
            productManifestReader.productInfo = new ProductInformation(productManifestFilePath);
            // Any whitespace character (space, tab, newline) in the text of ProductIdentity stops
            // loading. The stream factory checks Id instead.
            if (System.Text.RegularExpressions.Regex.IsMatch(productManifestReader.productInfo.ProductIdentity.ToString(), @"\s"))
            {
               throw new ProductManifestReaderException("Product ID: '" + productManifestReader.productInfo.ProductIdentity.ToString() + "' contains invalid/whitespace character. This product cannot be loaded.");
            }
            foreach (OM.CategoryInformation category in productManifestReader.pmfReader.CategoriesInfo)
            {
               // Categories are converted one by one with a null second argument and kept in
               // manifest order.
               productManifestReader.categoriesInfo.Add(SettingsManager.ConvertCategoryInformationToCategoryInfo(category, null));
            }

            ///encrypted PMF should be indentify to either feature key or feature value should should be encrypted
            bool isEncrypted = false;
            // Only the first byte is read to pick how features are copied. A first byte of 0xFE
            // counts as not encrypted. Any other value counts as encrypted, and so does -1 from an
            // empty file.
            FileStream readStream = new FileStream(productManifestFilePath, FileMode.Open, FileAccess.Read);
            int signature = readStream.ReadByte();
            readStream.Seek(0, SeekOrigin.Begin);
            if (signature != 0xFE)
            {
               isEncrypted = true;
            }

            readStream.Close();

            // Features keep manifest order. A feature id with whitespace aborts the whole read,
            // not just that feature.
            foreach (OM.FeatureInformation feature in productManifestReader.pmfReader.FeaturesInfo)
            {
               FeatureInformation featureInfo = new FeatureInformation();
               featureInfo.Id = feature.Id;
               if (System.Text.RegularExpressions.Regex.IsMatch(featureInfo.Id, @"\s"))
               {
                  throw new ProductManifestReaderException("Feature ID: '" + feature.Id + "' contains invalid/whitespace character. This product cannot be loaded.");
               }
               featureInfo.DisplayName = feature.Name;
               featureInfo.IsInternal = feature.IsInternal;
               featureInfo.IsDefaultSelected = feature.isDefaultSelected;
               featureInfo.IsSelectionLocked = feature.IsSelectionLocked;
               featureInfo.IsRequiresLicense = feature.IsRequiresLicense;
               featureInfo.MinimumUsage = feature.MinimumUsage.Value;
               featureInfo.MaximumUsage = feature.MaximumUsage.Value;
               // The cast goes by underlying numeric value, so FeatureType must keep the same
               // numbering as the OptionManager classification.
               featureInfo.Classification = (FeatureType)feature.Classification;
               if (isEncrypted)
               {

                  // Id and key pairs are copied only for manifests treated as encrypted. For a
                  // plain manifest, featureData stays empty.
                  foreach (OM.FeatureData item in feature.FeatureIdKeyData)
                  {
                     FeatureData featureData = new FeatureData();
                     featureData.Id = item.Id;
                     featureData.Key = item.Key;
                     featureInfo.featureData.Add(featureData);
                  }

               }

               productManifestReader.featuresInfo.Add(featureInfo);
            }
            //Feature based RPK's
            foreach (OM.MediaInformationContext mic in productManifestReader.pmfReader.MediaInfo.MediaContextInfo)
            {
               // The existing keys are scanned case-insensitively instead of using a dictionary
               // lookup, because the dictionary compares keys exactly. For example, with the key
               // "Drive" already stored, a package whose feature id is "drive" joins the "Drive"
               // group.
               string featureId = null;
               foreach (string item in productManifestReader.packageInfo.robotPackageDetails.Keys)
               {
                  if (item.ToLower(CultureInfo.InvariantCulture) == mic.FeatureId.ToLower(CultureInfo.InvariantCulture))
                  {
                     featureId = item;
                     break;
                  }
               }
               // No group matched, so a new group is started with this package as its first entry.
               if (featureId == null)
               {
                  RobotPackageDetails packageDetails = new RobotPackageDetails();
                  packageDetails.robotPackage.Add(productManifestReader.GetRobotPackage(mic));

                  // A package without a feature id is keyed by its own digest. A second such
                  // package with the same digest makes Add throw, which surfaces as
                  // ProductManifestReaderException.
                  if (!string.IsNullOrEmpty(mic.FeatureId))
                  {
                     productManifestReader.packageInfo.robotPackageDetails.Add(mic.FeatureId, packageDetails);
                  }
                  else
                  {
                     productManifestReader.packageInfo.robotPackageDetails.Add(packageDetails.robotPackage.First().Digest, packageDetails);
                  }
               }
               else
               {
                  // The package is appended under the stored key's spelling, not the spelling in
                  // this media entry.
                  productManifestReader.packageInfo.robotPackageDetails[featureId].robotPackage.Add(productManifestReader.GetRobotPackage(mic));
               }
            }

            return productManifestReader;
         }
         catch (System.Exception ex)
         {
            throw new ProductManifestReaderException(ex.Message);
         }
      }

      /// <summary>
      /// This method returns the ProductManifestReader object constructed with the information from the given Product Manifest File (file stream).
      /// </summary>
      /// <param name="productManifestStream">Product Manifest File Stream.</param>
      /// <returns>product manifest reader object.</returns>
      public static ProductManifestReader ProductManifestFileReader(System.IO.MemoryStream productManifestStream)
      {
         // Same wrapping as the path factory: any failure becomes ProductManifestReaderException
         // with the message only.
         try
         {
            ProductManifestReader productManifestReader = new ProductManifestReader();

            // The reader parses the caller's stream. The same stream object is kept on productInfo
            // below.
            productManifestReader.pmfReader = OM.ProductManifestReader.ProductManifestFileReader(productManifestStream);

            // The parameterless constructor does no validation and reads no file.
            // DistributionIdentity, payload path, installation path, manifest version and creation
            // date therefore stay unset on this path.
            productManifestReader.productInfo = new ProductInformation();
            productManifestReader.productInfo.Id = productManifestReader.pmfReader.ProductInfo.Id;
            // Here the whitespace check runs on Id, not on the ProductIdentity text checked by the
            // path factory.
            if (System.Text.RegularExpressions.Regex.IsMatch(productManifestReader.productInfo.Id, @"\s"))
            {
               throw new ProductManifestReaderException("The product ID: '" + productManifestReader.productInfo.Id + "' contains invalid/whitespace character. This product cannot be loaded.");
            }
            productManifestReader.productInfo.ProductDescription = productManifestReader.pmfReader.ProductInfo.ProductDescription;
            productManifestReader.productInfo.VersionName = productManifestReader.pmfReader.ProductInfo.VersionName;
            productManifestReader.productInfo.Copyright = productManifestReader.pmfReader.ProductInfo.Copyright;
            productManifestReader.productInfo.ProductIdentity = new ProductId(productManifestReader.pmfReader.ProductInfo.Name, productManifestReader.pmfReader.ProductInfo.Version);
            productManifestReader.productInfo.Publisher = productManifestReader.pmfReader.ProductInfo.Publisher;
            productManifestReader.productInfo.CompanyUrl = productManifestReader.pmfReader.ProductInfo.CompanyUrl;

            // An unrecognised product type is read as AddIn, as the path constructor does.
            if (productManifestReader.pmfReader.ProductInfo.ProductType.ToLower(CultureInfo.InvariantCulture) == "robotwareinstaller")
            {
               productManifestReader.productInfo.ProductType = ProductType.RobotWareInstaller;
            }
            else if (productManifestReader.pmfReader.ProductInfo.ProductType.ToLower(CultureInfo.InvariantCulture) == "robotware")
            {
               productManifestReader.productInfo.ProductType = ProductType.RobotWare;
            }
            else if (productManifestReader.pmfReader.ProductInfo.ProductType.ToLower(CultureInfo.InvariantCulture) == "bootserver")
            {
               productManifestReader.productInfo.ProductType = ProductType.BootServer;
            }
            else if (productManifestReader.pmfReader.ProductInfo.ProductType.ToLower(CultureInfo.InvariantCulture) == "addin")
            {
               productManifestReader.productInfo.ProductType = ProductType.AddIn;
            }
            else if (productManifestReader.pmfReader.ProductInfo.ProductType.ToLower(CultureInfo.InvariantCulture) == "robotos")
            {
               productManifestReader.productInfo.ProductType = ProductType.RobotOS;
            }
            else
            {
               productManifestReader.productInfo.ProductType = ProductType.AddIn;
            }
            productManifestReader.productInfo.ProductManifestStream = productManifestStream;
            // Replaces the list the parameterless constructor created, so only the dependencies
            // copied below are present.
            productManifestReader.productInfo.ProductDependencyInfo = new List<ProductDependencyInformation>();

            foreach (OM.ProductDependencyInformation productDependency in productManifestReader.pmfReader.ProductInfo.ProductDependencyInfo)
            {
               ProductDependencyInformation productDependencyInfo = new ProductDependencyInformation();
               productDependencyInfo.Id = productDependency.Id;
               productDependencyInfo.Name = productDependency.Name;
               productDependencyInfo.Publisher = productDependency.Publisher;

               // This chain has no final else. An unrecognised dependency type leaves ProductType
               // at the default value that ProductDependencyInformation gives it, not AddIn.
               if (productDependency.ProductType.ToLower(CultureInfo.InvariantCulture) == "robotwareinstaller")
               {
                  productDependencyInfo.ProductType = ProductType.RobotWareInstaller;
               }
               else if (productDependency.ProductType.ToLower(CultureInfo.InvariantCulture) == "robotware")
               {
                  productDependencyInfo.ProductType = ProductType.RobotWare;
               }
               else if (productDependency.ProductType.ToLower(CultureInfo.InvariantCulture) == "bootserver")
               {
                  productDependencyInfo.ProductType = ProductType.BootServer;
               }
               else if (productDependency.ProductType.ToLower(CultureInfo.InvariantCulture) == "addin")
               {
                  productDependencyInfo.ProductType = ProductType.AddIn;
               }
               else if (productDependency.ProductType.ToLower(CultureInfo.InvariantCulture) == "robotos")
               {
                  productDependencyInfo.ProductType = ProductType.RobotOS;
               }
               productDependencyInfo.MaxVersion = productDependency.MaxVersion;
               productDependencyInfo.MinVersion = productDependency.MinVersion;
               foreach (OM.Platform platform in productDependency.PlatformTypes)
               {
                  if (platform == OM.Platform.VC)
                  {
                     productDependencyInfo.PlatformTypes.Add(PlatformType.VC);
                  }
                  else if (platform == OM.Platform.RC)
                  {
                     productDependencyInfo.PlatformTypes.Add(PlatformType.RC);
                  }
                  else if (platform == OM.Platform.RCSimulation)
                  {
                     productDependencyInfo.PlatformTypes.Add(PlatformType.RCSimulation);
                  }
                  else if (platform == OM.Platform.All)
                  {
                     productDependencyInfo.PlatformTypes.Add(PlatformType.VC);
                     productDependencyInfo.PlatformTypes.Add(PlatformType.RC);
                     productDependencyInfo.PlatformTypes.Add(PlatformType.RCSimulation);
                  }
               }
               productManifestReader.productInfo.ProductDependencyInfo.Add(productDependencyInfo);
            }

            foreach (OM.CategoryInformation category in productManifestReader.pmfReader.CategoriesInfo)
            {
               productManifestReader.categoriesInfo.Add(SettingsManager.ConvertCategoryInformationToCategoryInfo(category, null));
            }

            // Features are copied without any id and key data and without the first-byte check, so
            // featureData stays empty on this path.
            foreach (OM.FeatureInformation feature in productManifestReader.pmfReader.FeaturesInfo)
            {
               FeatureInformation featureInfo = new FeatureInformation();
               featureInfo.Id = feature.Id;
               if (System.Text.RegularExpressions.Regex.IsMatch(featureInfo.Id, @"\s"))
               {
                  throw new ProductManifestReaderException("Feature ID: '" + feature.Id + "' contains invalid/whitespace character. This product cannot be loaded.");
               }
               featureInfo.DisplayName = feature.Name;
               featureInfo.IsInternal = feature.IsInternal;
               featureInfo.IsDefaultSelected = feature.isDefaultSelected;
               featureInfo.IsSelectionLocked = feature.IsSelectionLocked;
               featureInfo.IsRequiresLicense = feature.IsRequiresLicense;
               featureInfo.MinimumUsage = feature.MinimumUsage.Value;
               featureInfo.MaximumUsage = feature.MaximumUsage.Value;
               featureInfo.Classification = (FeatureType)feature.Classification;
               productManifestReader.featuresInfo.Add(featureInfo);
            }

            // Packages are grouped by feature id as in the path factory, but with no digest
            // fallback. Packages with an empty feature id all share the "" key: the first one
            // creates it, and later ones find it in the scan.
            foreach (OM.MediaInformationContext mic in productManifestReader.pmfReader.MediaInfo.MediaContextInfo)
            {
               string featureId = null;
               foreach (string item in productManifestReader.packageInfo.robotPackageDetails.Keys)
               {
                  if (item.ToLower(CultureInfo.InvariantCulture) == mic.FeatureId.ToLower(CultureInfo.InvariantCulture))
                  {
                     featureId = item;
                     break;
                  }
               }
               if (featureId == null)
               {
                  RobotPackageDetails packageDetails = new RobotPackageDetails();
                  packageDetails.robotPackage.Add(productManifestReader.GetRobotPackage(mic));
                  productManifestReader.packageInfo.robotPackageDetails.Add(mic.FeatureId, packageDetails);
               }
               else
               {
                  productManifestReader.packageInfo.robotPackageDetails[featureId].robotPackage.Add(productManifestReader.GetRobotPackage(mic));
               }
            }
            return productManifestReader;
         }
         catch (System.Exception ex)
         {
            throw new ProductManifestReaderException(ex.Message);
         }
      }

      /// <summary>
      /// This method returns the dependency for the given feature.
      /// </summary>
      /// <param name="featureId">feature identity.</param>
      /// <returns>The dependency for the given feature.</returns>
      public Dependency GetDependency(string featureId)
      {
         try
         {
            // Rule lookups go to the OptionManager reader kept in pmfReader.
            OM.Dependency optionMgrDep = pmfReader.RulesInfo.GetDependency(featureId);
            // A null from OptionManager is passed through as null. The returned collections are
            // those the OptionManager properties return; no copies are made here.
            return (optionMgrDep == null ? null : new Dependency()
                {
                    DependencyAndFeatures = optionMgrDep.DependencyAndFeatures,
                    DependencyORFeatures = optionMgrDep.DependencyORFeatures,
                    FeatureId = optionMgrDep.FeatureId
                });
         }
         catch (Exception ex)
         {
            // Failures are rethrown as FeatureDependencyException, keeping only the message.
            throw new FeatureDependencyException(ex.Message);
         }
      }

      /// <summary>
      /// This method returns the conflicts for the given feature.
      /// </summary>
      /// <param name="featureId">feature identity.</param>
      /// <returns>Conflicts for the given feature.</returns>
      public Conflict GetConflicts(string featureId)
      {
         try
         {
            // Works like GetDependency: it queries the kept OptionManager rules and passes a null
            // result through unchanged.
            OM.Conflict optionMgrConf = pmfReader.RulesInfo.GetConflicts(featureId);
            return (optionMgrConf == null ? null : new Conflict()
                {
                    ConflictFeatures = optionMgrConf.ConflictFeatures,
                    FeatureId = optionMgrConf.FeatureId
                });
         }
         catch (Exception ex)
         {
            // Failures are rethrown as FeatureConflictException, keeping only the message.
            throw new FeatureConflictException(ex.Message);
         }
      }

      /// <summary>
      /// This method returns the feature information for the given feature.
      /// </summary>
      /// <param name="featureId">Feature Identity.</param>
      /// <returns>Feature information for the given feature.</returns>
      public FeatureInformation GetFeatureInformation(string featureId)
      {
         // A null or empty id throws ArgumentException directly. This method has no wrapping try
         // block.
         if (String.IsNullOrEmpty(featureId))
         {
            throw new ArgumentException("given featureId is invalid");
         }

         // Linear search that ignores letter case. The first match in manifest order wins, and
         // null is returned when nothing matches.
         foreach (FeatureInformation feature in featuresInfo)
         {
            if (feature.Id.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
            {
               return feature;
            }
         } // end for
         return null;
      }

      /// <summary>
      /// Method to get the robot package for a given media contex info.
      /// </summary>
      /// <param name="mic">media context info.</param>
      /// <returns>RobotPackage Object.</returns>
      RobotPackage GetRobotPackage(OM.MediaInformationContext mic)
      {
         // The package Id is the rpk file name from the media entry, which GetAllRPKFileNames
         // later collects.
         RobotPackage package = new RobotPackage();
         package.Id = mic.RobotPackageName;
         package.Digest = mic.PackageDigest;

         // Each listed platform adds its matches, and All adds RC, RCSimulation and VC. A list
         // holding both All and RC therefore adds RC twice. Values outside these four, such as
         // Common, add nothing, so a Common-only package is skipped by the platform filter in
         // GetAllRPKFileNames.
         foreach (OM.Platform platForm in mic.PlatformTypes)
         {
            if (platForm == OM.Platform.All)
            {
               package.SupportedPlatForms.Add(PlatformType.RC);
               package.SupportedPlatForms.Add(PlatformType.RCSimulation);
               package.SupportedPlatForms.Add(PlatformType.VC);
            }
            else if (platForm == OM.Platform.RC)
            {
               package.SupportedPlatForms.Add(PlatformType.RC);
            }
            else if (platForm == OM.Platform.RCSimulation)
            {
               package.SupportedPlatForms.Add(PlatformType.RCSimulation);
            }
            else if (platForm == OM.Platform.VC)
            {
               package.SupportedPlatForms.Add(PlatformType.VC);
            }
         }
         return package;
      }
   }
}
