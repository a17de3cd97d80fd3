using System.Collections.Generic;
using System.IO;
using System;
using System.Globalization;

namespace DRAVEVIO.Robotics.RIM
{
   /// <summary>
   /// This  class represents the RM Option Distribution finder.
   /// </summary>
   public class ProductDistributionFinder
   {
      /// <summary>
      /// returns list of product identities inside given path
      /// </summary>
      /// <param name="searchPath">search path</param>
      /// <returns>list of product identities</returns>
      public static IEnumerable<ProductDistributionId> GetProductDistribution(string searchPath)
      {
         // Only a missing search root throws, and an empty root gives an empty list.
         if (!Directory.Exists(searchPath))
         {
            throw new DirectoryNotFoundException("Provided search path not found");
         }

         List<ProductDistributionId> productDistributions = new List<ProductDistributionId>();

         // Only direct subfolders are scanned, one level deep.
         string[] productDirs = Directory.GetDirectories(searchPath);

         foreach (string distribution in productDirs)
         {
            // Subfolders that fail validation or signature checks are skipped without a message,
            // and any other exception stops the whole scan.
            try
            {
               // check if the distribution if valid
               ProductDistributionValidator.ValidateProductDistribution(distribution);
               ProductInformation productInfo = GetDistributionInfo(distribution);
               ProductDistributionId productDistributionId = new ProductDistributionId(productInfo.ProductIdentity.Name, productInfo.ProductIdentity.Version, distribution);
               productDistributions.Add(productDistributionId);
            }
            catch (InvalidProductDistributionException)
            {
               //This is a non issue, beacuse not all the subdirectories for a given search path will be a valid produtc distribution
            }
            catch (SoldeVex.DSVerificationFailedException)
            {
               //This is a non issue, beacuse not all the subdirectories for a given search path will have a product dis content signature
            }
            catch (OptionManager.InvalidProductManifestException)
            {
               //A manifest that its validator refuses, signature included, is skipped the same way
            }
         }

         return productDistributions;
      }

      /// <summary>
      /// returns list of product information inside given path
      /// </summary>
      /// <param name="searchPath">search path</param>
      /// <returns>list of product information</returns>
      public static IEnumerable<ProductInformation> GetProductInformationFromDistribution(string searchPath)
      {
         if (!Directory.Exists(searchPath))
         {
            throw new DirectoryNotFoundException("Provided search path not found");
         }

         List<ProductInformation> productList = new List<ProductInformation>();

         string[] productDirs = Directory.GetDirectories(searchPath);

         foreach (string distribution in productDirs)
         {
            try
            {
               // check if the distribution if valid
               ProductDistributionValidator.ValidateProductDistribution(distribution);
               ProductInformation productInfo = GetDistributionInfo(distribution);
               productList.Add(productInfo);
            }
            catch (InvalidProductDistributionException)
            {
               //This is a non issue, beacuse not all the subdirectories for a given search path will be a valid produtc distribution
            }
            catch (SoldeVex.DSVerificationFailedException)
            {
               //This is a non issue, beacuse not all the subdirectories for a given search path will have a product dis content signature
            }
            catch (OptionManager.InvalidProductManifestException)
            {
               //A manifest that its validator refuses, signature included, is skipped the same way
            }
         }

         return productList;
      }

      /// <summary>
      /// The first manifest whose product name is not "bootserver" (in any letter case) is used. If
      /// every manifest is a boot server, the folder is not a product distribution.
      /// </summary>
      private static ProductInformation GetDistributionInfo(string path)
      {
         string[] productManifestFiles = Directory.GetFiles(path, "*.rmf");

         foreach (string productManifest in productManifestFiles)
         {
            ProductManifestReader manifestReader = ProductManifestReader.ProductManifestFileReader(productManifest);
            // Directory.GetFiles does not promise any order, so with several non-bootserver
            // manifests the one picked can differ between machines.
            if (manifestReader.ProductInfo.ProductIdentity.Name.ToLower(CultureInfo.InvariantCulture) != "bootserver")
            {
               return manifestReader.ProductInfo;
            }
         }
         throw new InvalidProductDistributionException("Given productDistribution has only boot server manifests");
      }
   }
}
