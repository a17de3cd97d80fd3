/*
 * Checks a product manifest file and throws on the first rule it breaks; it returns nothing on
 * success. The public entry point checks the file exists and has a .xml or .rmf extension. It then
 * reads the file through ProductManifestReader and checks the version fields and the feature ids,
 * and that each category refers only to features of its own kind. Last, it reads the file's
 * embedded signature. Unsigned manifests, and signed ones whose allowed-namespace list is empty,
 * go to the reader-based overload. Manifests with namespaces must have every feature id start with
 * one of those namespaces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using SoldeVex;

namespace OptionManager
{
    /// <summary>
    /// Holds no state: every member is static, and each call works only on the path it is given.
    /// </summary>
    public class ProductManifestValidator
    {
        /// <summary>
        /// The extension test is an exact string comparison, so "a.XML" fails it even though
        /// "a.xml" passes. The file's contents are read only after both file checks succeed.
        /// </summary>
        public static void ValidateProductManifest(string productManifestPath)
        {
            if (!File.Exists(productManifestPath))
            {
                throw new ArgumentException("Could not locate the specification for product source files.  File name: " + Path.GetFileName(productManifestPath));
            }
            if (Path.GetExtension(productManifestPath) != ".xml" && Path.GetExtension(productManifestPath) != ".rmf")
            {
                throw new ArgumentException("The specification for product source files must be a .xml or .rmf file.");
            }
            ValidateSchema(productManifestPath);
        }

        /// <summary>
        /// Runs in a fixed order: the structural checks, then the feature and category checks, then
        /// the signature checks. The structural and category checks run on unsigned manifests too.
        /// </summary>
        private static void ValidateSchema(string productManifestPath)
        {
            ProductManifestReader productManifestReader =
                ProductManifestReader.ProductManifestFileReader(productManifestPath);
            // A null or empty version is concatenated as empty text, so the message then shows a
            // blank where the version would be.
            if (string.IsNullOrEmpty(productManifestReader.ProductInfo.Version))
            {
                throw new InvalidProductManifestException("The schema version " +
                                                           productManifestReader.ProductInfo.Version +
                                                           " specified in the manifest file " +
                                                           Path.GetFileName(productManifestPath) + " is invalid.");
            }

            foreach (var productDependencyInformation in productManifestReader.ProductInfo.ProductDependencyInfo)
            {
                // minVersion is required on every dependency, while maxVersion is optional. When
                // maxVersion is missing, the dependency is accepted without any range test.
                if (string.IsNullOrEmpty(productDependencyInformation.MinVersion))
                {
                    throw new InvalidProductManifestException(
                        "Specification is invalid for minVersion attribute in productDependencyInfo element in the manifest file " +
                        Path.GetFileName(productManifestPath));
                }

                if (string.IsNullOrEmpty(productDependencyInformation.MaxVersion))
                {
                    continue;
                }

                // The dependency is rejected when VersionMatch, built from its min and max,
                // reports IsRange as true.
                VersionMatch versionMatch = new VersionMatch(
                    productDependencyInformation.MinVersion, productDependencyInformation.MaxVersion);

                if (versionMatch.IsRange)
                {
                    throw new InvalidProductManifestException(
                        "Specification is invalid for maxVersion attribute in productDependencyInfo element in the manifest file " +
                        Path.GetFileName(productManifestPath));
                }
            }

            productManifestReader.ProductInfo.Publisher.ToLower().Trim();
            // These lists split the feature ids by classification. They must be filled before the
            // category loop, which checks each category feature against them. Contains on a List
            // is a linear scan.
            List<string> listProductFeatureId = new List<string>();
            List<string> listOptionFeatureId = new List<string>();
            foreach (FeatureInformation featureInformation in productManifestReader.FeaturesInfo)
            {
                // Only Product-classified features have their key data checked. The check looks
                // only for a "|", so "x|" passes, and neither side of the separator is validated.
                if (featureInformation.Classification == FeatureType.Product)
                {
                    foreach (FeatureData featureData in featureInformation.FeatureIdKeyData)
                    {
                        if (!featureData.Key.Contains("|"))
                        {
                            throw new InvalidProductManifestException(
                                "The IdKeyData string for the feature " + featureInformation.Id +
                                " must have an \"|\" separating the dot notation array index length from its corresponding 6 digit hex value.  Manifest file name: " +
                                Path.GetFileName(productManifestPath));
                        }

                        if (!featureData.Id.Contains("|"))
                        {
                            throw new InvalidProductManifestException(
                                "The featureId attribute string for the feature " + featureInformation.Id +
                                " must have an \"|\" separating the dot notation array index length from its corresponding 6 digit hex value.  Manifest file name: " +
                                Path.GetFileName(productManifestPath));
                        }
                    }

                    listProductFeatureId.Add(featureInformation.Id);
                }
                else
                {
                    listOptionFeatureId.Add(featureInformation.Id);
                }
            }

            foreach (CategoryInformation categoryInformation in productManifestReader.CategoriesInfo)
            {
                // An option category accepts only option feature ids. A product id gets its own
                // error, and an id in neither list is reported as not existing. The first bad
                // feature ends validation.
                if (categoryInformation.CategoryFeaturesType == CategoryFeaturesType.ContainsOptionIds)
                {
                    //There shouldn't be features IDs used by product defined
                    foreach (string feature in categoryInformation.CategoryFeatures)
                    {
                        if (listOptionFeatureId.Contains(feature))
                        {
                            continue;
                        }

                        if (listProductFeatureId.Contains(feature))
                        {
                            throw new InvalidProductManifestException("The category " + categoryInformation.Name +
                                                                       " has a feature " + feature +
                                                                       " which is not marked as an option feature in the manifest file " +
                                                                       Path.GetFileName(productManifestPath));
                        }

                        throw new InvalidProductManifestException("The category " + categoryInformation.Name +
                                                                   " uses an not existing feature " + feature +
                                                                   " in the manifest file " +
                                                                   Path.GetFileName(productManifestPath));
                    }
                }
                else
                {
                    // This mirrors the option branch: every category that is not an option
                    // category must list only product feature ids.
                    foreach (string feature in categoryInformation.CategoryFeatures)
                    {
                        if (listProductFeatureId.Contains(feature))
                        {
                            continue;
                        }

                        if (listOptionFeatureId.Contains(feature))
                        {
                            throw new InvalidProductManifestException("The category " + categoryInformation.Name + " has a feature " + feature +
                                                                       " which is not marked as a product id feature in the manifest file " +
                                                                       Path.GetFileName(productManifestPath));
                        }

                        throw new InvalidProductManifestException("The category " + categoryInformation.Name + " uses an not existing feature " + feature +
                                                                   " in the manifest file " + Path.GetFileName(productManifestPath));
                    }
                }
            }

            #region Verify product manifest
            //Use DSVerifier API to verify the manifest files.
            SignedCms xmlSignature = DSVerifier.GetXMLSignature(productManifestPath);
            // With no signature, the manifest gets only the reader-based checks, and every
            // signature step below is skipped.
            if (xmlSignature == null)
            {
                ValidateSchema(productManifestReader);
                return;
            }
            // This first lookup passes false. A non-empty result here rejects the file before the
            // signature is verified.
            string certAuthList = DSVerifier.GetAllowedNamespacesFromSignature(xmlSignature, false);
            if (!string.IsNullOrEmpty(certAuthList))
            {
                throw new InvalidProductManifestException(
                    "The manifest file has not been signed with a valid Open Options certificate. Manifest file name: " +
                    Path.GetFileName(productManifestPath));
            }

            // Verification failures are rethrown as InvalidProductManifestException, so callers
            // handle one exception type. Only the message is carried over.
            try
            {
                DSVerifier.VerifyXMLSignature(productManifestPath);
            }
            catch (DSVerificationFailedException dsVerificationFailedException)
            {
                throw new InvalidProductManifestException(
                    (dsVerificationFailedException).Message);
            }

            // The second lookup passes true, and its result must agree with the product id. An id
            // without the "IRC" prefix needs a non-empty list, and an "IRC" id needs an empty one.
            // For example, id "IRC1" with an empty list is accepted here, and id "ABC" with
            // "ABC;XYZ" is also accepted.
            certAuthList = DSVerifier.GetAllowedNamespacesFromSignature(xmlSignature, true);
            if (!productManifestReader.ProductInfo.Id.StartsWith("IRC") && string.IsNullOrEmpty(certAuthList))
            {
                throw new InvalidProductManifestException(
                    "There are no attributes in the certificate that allow signing the above manifest file. Manifest file name: " +
                    Path.GetFileName(productManifestPath));
            }
            if (productManifestReader.ProductInfo.Id.StartsWith("IRC") && !string.IsNullOrEmpty(certAuthList))
            {
                throw new InvalidProductManifestException(
                    "The Client certificate has attributes that are allowed to sign the above manifest file. But the name of the product id specified in the manifest file suggest otherwise. Manifest file name: " +
                    Path.GetFileName(productManifestPath));
            }

            // The two checks above mean that an empty list can be reached only by an "IRC" product
            // id, which then gets the same checks as an unsigned file.
            if (string.IsNullOrEmpty(certAuthList))
            {
                ValidateSchema(productManifestReader);
                return;
            }

            // Empty entries are removed, so "ABC;;XYZ;" gives the two prefixes "ABC" and "XYZ".
            string[] productFeaturAttributesNames = (certAuthList).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // Fails if any feature both starts with "IRC" and requires a license.
            if (productManifestReader.FeaturesInfo.Any(featureInformation => featureInformation.Id.StartsWith("IRC") && featureInformation.IsRequiresLicense))
            {
                throw new InvalidProductManifestException("All the features in the manifest file " + Path.GetFileName(productManifestPath) + " do not start with the IRC string.");
            }
            // Each feature id must start with at least one allowed prefix. With the prefixes "ABC"
            // and "XYZ", "ABC_F1" passes but "QRS_F2" fails. An empty feature list passes, because
            // All on an empty sequence returns true.
            if (productManifestReader.FeaturesInfo.All(featureInformation => productFeaturAttributesNames.Any(featureInformation.Id.StartsWith)) == false)
            {
                throw new InvalidProductManifestException("Manifest file provided might not be original file. Make sure right manifest file is provided. Invalid file name: " + Path.GetFileName(productManifestPath));
            }
            #endregion
        }

        /// <summary>
        /// Applies to manifests that are unsigned or whose signature allows no namespaces. The
        /// product id must start with "IRC". When there are features, at least one must start with
        /// "IRC" and none may require a license.
        /// </summary>
        private static void ValidateSchema(ProductManifestReader productManifestReader)
        { 
            if (!productManifestReader.ProductInfo.Id.StartsWith("IRC"))
            {
                throw new InvalidProductManifestException("Manifest file either have null options or no product license options under noLicneseRequiredForOptions element. Common mis-configurations include: - Invalid XML character like & in the file. - SourceFilePath element has year and omitted description attribute. - There is only comma in the source file path element.");
            }

            // This guard matters: without it, an empty feature list would fail the negated Any
            // test below.
            if (productManifestReader.FeaturesInfo.Count() > 0)
            {
                if (!productManifestReader.FeaturesInfo.Any(featureInformation => featureInformation.Id.StartsWith("IRC")))
                {
                    throw new InvalidProductManifestException("The product license feature does not list any feature VCD files.");
                }
            }

            // Any on an empty sequence is already false, so this guard does not change the
            // outcome.
            if (productManifestReader.FeaturesInfo.Count() > 0)
            {
                if (productManifestReader.FeaturesInfo.Any(featureInformation => featureInformation.IsRequiresLicense))
                {
                    throw new InvalidProductManifestException("There are options listed as require license under noLicneseRequiredForOptions element in the manifest file.");
                }
            }
        }
    }
}
