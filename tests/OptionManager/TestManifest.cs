/*
 * Builds manifest XML as plain strings, writes it into fresh temporary folders, and puts
 * FeatureInformation objects straight into the feature list of a product already added to a
 * RoboticsOption. Tests in ManifestReaderTests, ManifestValidatorTests and RoboticsOptionTests
 * depend on the exact ids, versions and packages in Body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OptionManager;

namespace Tests.OptionManager
{
    /// <summary>
    /// Manifests written for the tests, and feature information put into an added product (the
    /// feature parser reads hidden names, so features cannot come from a manifest).
    /// </summary>
    internal static class TestManifest
    {
        internal static string NewFolder()
        {
            // The GUID in N format gives 32 hex digits without dashes, so each call gets a new
            // folder, and nothing here deletes it.
            string folder = Path.Combine(Path.GetTempPath(), "om-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Header, two product dependencies, packages and rules.</summary>
        internal static string Xml(string id, string name, string version, string type, string body = null)
        {
            // Values are pasted in without escaping, which is how the "We|ld" name reaches the
            // reader unchanged. VersionName becomes the name and version joined by a space, e.g.
            // "Weld 2.1.0", and a null body adds nothing.
            return "<Product Id=\"" + id + "\" Name=\"" + name + "\" Version=\"" + version + "\" VersionName=\"" + name + " " + version +
                   "\" CompanyUrl=\"https://example.com\" CreationDate=\"2024-05-06\" Publisher=\"Example\" Copyright=\"(c) Example\" Type=\"" + type + "\">" +
                   "<ProductInformation ManifestVersion=\"1.2\"/><Compatibility Version=\"2.0\"/><Description>Test product</Description>" +
                   (body ?? "") + "</Product>";
        }

        internal const string Body =
            "<ProductDependency Id=\"dravevio.base\" Name=\"Base\" Type=\"base\" MinVersion=\"6.10\" MaxVersion=\"6.99\" Platform=\"linux,windows\"/>" +
            "<ProductDependency Id=\"dravevio.vision\" Name=\"Vision\" Type=\"AddIn\" MinVersion=\"1.0\"/>" +
            "<Family><Features><Feature Id=\"weld.base\"><Package Id=\"weldnochoice\" Digest=\"d1\" Dependency=\"no_choice\"/>" +
            "<Package Id=\"weldall\" Digest=\"d2\"/></Feature></Features></Family>" +
            "<Dependencies><Feature id=\"weld.a\"><RequiredFeature id=\"weld.b\"/><OptionalDependency id=\"weld.c\"/><OptionalDependency id=\"weld.d\"/></Feature></Dependencies>" +
            "<Conflicts><RequiredFeature id=\"weld.a\"/><RequiredFeature id=\"weld.e\"/></Conflicts>";

        internal static string Write(string folder, string fileName, string xml)
        {
            string path = Path.Combine(folder, fileName);
            // WriteAllText replaces a file of the same name, so writing weld.rmf twice in one
            // folder keeps only the latest XML.
            File.WriteAllText(path, xml);
            return path;
        }

        /// <summary>Adds a feature to the features read for the option object's product number index.</summary>
        internal static FeatureInformation AddFeature(RoboticsOption option, int product, string id, FeatureType type, params (string Id, string Key)[] keyData)
        {
            // The true argument lets Activator use a non-public parameterless constructor.
            FeatureInformation info = (FeatureInformation)Activator.CreateInstance(typeof(FeatureInformation), true);
            info.Id = id;
            info.Name = id.ToUpperInvariant();
            info.Classification = type;
            // MaximumUsage is fixed at 4 for every feature made here.
            info.MaximumUsage = 4;
            foreach (var data in keyData)
            {
                ((ICollection<FeatureData>)info.FeatureIdKeyData).Add(new FeatureData { Id = data.Id, Key = data.Key });
            }
            ((List<FeatureInformation>)option.ManifestReaders[product].FeaturesInfo).Add(info);
            return info;
        }
    }
}
