using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using System.IO;
using OM = OptionManager;
using Lic = LicenseManager;
using DS = SoldeVex;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;

namespace DRAVEVIO.Robotics.RIM
{
   /// <summary>
   /// This class represents the RM Option Distribution validator.
   /// </summary>
   public class ProductDistributionValidator
   {
      /// <summary>
      /// Method to check if the product distribution structure is valid.
      /// </summary>
      /// <param name="productDistributionPath">Distribution_Path to be verified.</param>
      public static void ValidateProductDistribution(string productDistributionPath)
      {
         if (!Directory.Exists(productDistributionPath))
         {
            throw new InvalidProductDistributionException("Given productDistribution Path is wrong");
         }
         // get fileinfo of all rpks in the given distribution
         DirectoryInfo directoryInfo = new DirectoryInfo(productDistributionPath);
         // Both the rpk and rmf checks come first, so a folder with either kind of file missing
         // fails fast, before any manifest is parsed.
         FileInfo[] rpkFiles = directoryInfo.GetFiles("*.rpk");
         if (rpkFiles.Count() == 0)
         {
            throw new InvalidProductDistributionException("Given productDistribution does not have any rpk files");
         }
         // get fileinfo of all rmfs in the given distribution
         FileInfo[] rmfFiles = directoryInfo.GetFiles("*.rmf");
         if (rmfFiles.Count() == 0)
         {
            throw new InvalidProductDistributionException("Given productDistribution does not have any product manifest files");
         }
         // Manifests are checked in parallel; the first failure is rethrown unwrapped from the
         // AggregateException, so callers catch InvalidProductDistributionException.
         try
         {
         Parallel.ForEach(rmfFiles, (pmf) =>
            {
               //call product manifest validator.
               ValidateProductManifest(pmf.FullName);

               FileStream fs = new FileStream(pmf.FullName, FileMode.Open, FileAccess.Read);
               // Only a manifest whose first byte is 0xFE has its packages checked against
               // digests. ProductManifestReader treats any other first byte as the encrypted form.
               int signature = fs.ReadByte();
               fs.Seek(0, SeekOrigin.Begin);
               fs.Close();
               if (signature == 0xFE)
               {
                  //Call RPK reader for validation.
                  ValidateRpks(pmf.FullName, rpkFiles);
               }
            });
         }
         catch (AggregateException e)
         {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
         }
      }

      /// <summary>
      /// This method validates the given Product manifest.
      /// </summary>
      /// <param name="productManifestPath">Product Manifest Path.</param>
      public static void ValidateProductManifest(string productManifestPath)
      {
         OM.ProductManifestValidator.ValidateProductManifest(productManifestPath);
      }

      /// <summary>
      /// This method validates the given Robot RPK's.
      /// </summary>
      /// <param name="productManifestPath">Product Manifest Path.</param>
      /// <param name="rpkFiles">robot package's path list.</param>
      public static void ValidateRpks(string productManifestPath, FileInfo[] rpkFiles)
      {
         // An empty array is rejected before the manifest is opened.
         if (rpkFiles.Count() == 0)
         {
            throw new InvalidProductDistributionException("Given productDistribution does not have any rpk files");
         }
         OM.MediaInformation mediaInfo = OM.MediaInformation.GetMediaInformation(productManifestPath);
         IEnumerable<string> packageContents = mediaInfo.GetPackages(OM.Platform.Common);
         // Only the first listed package is matched here, as a substring of the full path, and a
         // manifest with no packages skips this check.
         if ((packageContents.Count() > 0) && (rpkFiles.Where(f => f.FullName.Contains(packageContents.First())).Count() == 0))
         {
            throw new InvalidProductDistributionException("Invalid productDistribution, rpk is missing ");
         }
         try
         {
         Parallel.ForEach(mediaInfo.MediaContextInfo, (mediaContext) =>
         {
            // Here the file name must match exactly, with letter case, and each package's digest
            // is then compared with the digest worked out from that file.
            var query = from product in rpkFiles
                        where product.Name == mediaContext.RobotPackageName
                        select product;

            //2. Check RPK name if it matches with mic.(Ex: bootserver.rpk)
            if (query.Count() == 0)
            {
               throw new InvalidProductDistributionException("product Distribution is corrupted");
            }

            if (mediaContext.PackageDigest != DS.DSUtility.GetRPKDigest(query.First().FullName))
            {
               throw new InvalidProductDistributionException("product Distribution is corrupted");
            }
         }
         );
         }
         catch (AggregateException e)
         {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
         }
      }
   }
}
