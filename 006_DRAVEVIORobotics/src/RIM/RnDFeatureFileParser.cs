using System;
using System.IO;
using System.Collections.Generic;

using System.Xml;
using System.Security;

namespace DRAVEVIO.Robotics.RIM
{
   /// <summary>
   /// Helper class for parsing RnD Order File.
   /// </summary>
   public static class RnDFeatureFileParser
   {
      /// <summary>
      /// Gets the Features list from RnD Order File.
      /// </summary>
      /// <param name="rndFeatureFile">Path to the RnD Order File.</param>
      /// <returns>Returns the collection reprsesenting features list.</returns>
      public static IEnumerable<string> GetRnDFeatureFileFeatures(string rndFeatureFile)
      {
         return GetRnDFeatureFileFeatures(rndFeatureFile, false);
      }

      /// <summary>
      /// Gets the Features list from RnD Order File.
      /// </summary>
      /// <param name="rndFeatureFile">Path to the RnD Order File.</param>
      /// <param name="activeSettingsOnly">Identifies whether to include only active Settings in RndFeaturesFile.</param>
      /// <returns>Returns the collection reprsesenting features list.</returns>
      public static IEnumerable<string> GetRnDFeatureFileFeatures(string rndFeatureFile, bool activeSettingsOnly)
      {
         if (!File.Exists(rndFeatureFile))
         {
            throw new ArgumentException("Given RnD Order File Path is wrong");
         }
         List<string> featureList = new List<string>();
         try
         {
            XmlDocument xmlDoc = new XmlDocument();
            // Turning off the resolver stops DTDs and external entities in the file from being
            // fetched while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(rndFeatureFile);
            foreach (System.Xml.XmlElement featureElement in xmlDoc.SelectNodes("/Features/Feature"))
            {
               bool addToFeatures = true;
               // Without the active-only flag every feature is returned. With it, only an
               // attribute that reads exactly as false drops the feature, and a missing or
               // unparsable value keeps it.
               if (activeSettingsOnly && featureElement.HasAttribute("includeInSettings"))
               {
                  if (!bool.TryParse(featureElement.GetAttribute("includeInSettings"), out addToFeatures))
                  {
                     addToFeatures = true;
                  }
               }
               if (addToFeatures)
               {
                  // A Feature element with no id attribute throws NullReferenceException, which is
                  // not caught here. Neither are XML parse errors: only access and security errors
                  // are wrapped.
                  featureList.Add(featureElement.Attributes["id"].InnerXml);
               }
            }
         }
         catch (UnauthorizedAccessException ex)
         {
            throw new RnDFeatureFileParserException(ex.Message);
         }
         catch (SecurityException ex)
         {
            throw new RnDFeatureFileParserException(ex.Message);
         }
         return featureList;
      }
   }
}
