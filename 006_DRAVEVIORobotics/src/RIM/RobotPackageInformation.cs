using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
   /// <summary>
   /// This class represents the package structure.
   /// </summary>
   public class RobotPackageInformation
   {

      /// <summary>
      /// Robot Package Information list.
      /// </summary>
      /// <value>Robot Package Information list.</value>
      public Dictionary<string, RobotPackageDetails> robotPackageDetails { get; internal set; }

      /// <summary>
      /// Robot Package Information constructor.
      /// </summary>
      public RobotPackageInformation()
      {
         // The dictionary is keyed by feature id, or by the package digest when a package has no
         // feature id.
         robotPackageDetails = new Dictionary<string, RobotPackageDetails>();
      }

      /// <summary>
      /// Method to get all the RPK file names.
      /// </summary>
      /// <returns>List of all available RPK file names.</returns>
      public IEnumerable<string> GetAllRPKFileNames()
      {
         // Duplicates are skipped, so an RPK shared by several features is listed once, in the
         // order it is first met.
         List<string> RPKList = new List<string>();
         foreach (RobotPackageDetails packageData in robotPackageDetails.Values)
         {
            foreach (RobotPackage package in packageData.robotPackage)
            {
               if (!RPKList.Contains(package.Id))
               {
                  RPKList.Add(package.Id);
               }
            }
         }
         return RPKList;
      }

      /// <summary>
      /// Method to get RPK file names for the given platform.
      /// </summary>
      /// <param name="platForm">platFrom specific</param>
      /// <returns>List of all available RPK file names.</returns>
      public IEnumerable<string> GetAllRPKFileNames(PlatformType platForm)
      {
         List<string> RPKList = new List<string>();
         foreach (RobotPackageDetails packageData in robotPackageDetails.Values)
         {
            foreach (RobotPackage package in packageData.robotPackage)
            {
               // A package is listed only when its platform list names this exact platform, so an
               // empty platform list excludes it from every platform query.
               if (package.SupportedPlatForms.Contains(platForm))
               {
                  if (!RPKList.Contains(package.Id))
                  {
                     RPKList.Add(package.Id);
                  }
               }
            }
         }
         return RPKList;
      }
   }

   /// <summary>
   /// This class represents the robot package details.
   /// </summary>
   public class RobotPackageDetails
   {
      /// <summary>
      /// Robot Package data.
      /// </summary>
      /// <value>Robot Package data.</value>
      public ICollection<RobotPackage> robotPackage { get; internal set; }

      /// <summary>
      /// Robot Package Details Constructor.
      /// </summary>
      public RobotPackageDetails()
      {
         // A list is created here so callers can add packages straight away without checking for
         // null.
         robotPackage = new List<RobotPackage>();
      }
   }

   /// <summary>
   /// This  class represents the Robot Package.
   /// </summary>
   public class RobotPackage
   {
      /// <summary>
      /// Name of RPK.
      /// </summary>
      /// <value>Name of RPK.</value>
      public string Id { get; set; }
      /// <summary>
      /// Supported platform types.
      /// </summary>
      /// <value>Supported platform types.</value>
      public ICollection<PlatformType> SupportedPlatForms;

      /// <summary>
      /// RPK Digest.
      /// </summary>
      public string Digest;

      /// <summary>
      /// Robot Package Constructor.
      /// </summary>
      public RobotPackage()
      {
         // Manifests marked for every platform add all three platform values, so this list may
         // hold more than one entry.
         SupportedPlatForms = new List<PlatformType>();
      }
   }
}
