using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DRAVEVIO.Robotics.RIM;
using SoldeVex;
using Tests.SoldeVex;

namespace Tests.Controllers
{
    /// <summary>Product distributions, a licence and a controller system made in the test.</summary>
    internal static class ControllerData
    {
        private const string Ns = "http://licensing.vendor.example/Products/";

        /// <summary>
        /// &lt;search&gt;/&lt;name&gt;/ with a signed &lt;name&gt;.rmf (no features, no categories) naming one
        /// package, the package file and a .rpk. The package id has no dot: MediaInformation puts the
        /// product version in place of every dot of a package id.
        /// </summary>
        public static string Distribution(string search, string id, string name, string version, string type)
        {
            string dir = Path.Combine(search, name);
            Directory.CreateDirectory(dir);
            var doc = new XmlDocument();
            doc.LoadXml($"<Product Id='{id}' Name='{name}' Version='{version}' VersionName='{name} {version}' CompanyUrl='' CreationDate='2026-01-02' " +
                $"Publisher='Pub' Copyright='C' Type='{type}'><ProductInformation ManifestVersion='1.1'/><Description>{name}</Description>" +
                $"<Family><Features><Feature Id='media'><Package Id='{name}_pkg'/></Feature></Features></Family></Product>");
            DSCreator.SignXML(doc, Path.Combine(dir, name + ".rmf"), TestCert.Make("Publisher"), null, null, FileType.Pub);
            File.WriteAllText(Path.Combine(dir, name + "_pkg"), "package of " + name);
            File.WriteAllText(Path.Combine(dir, name + ".rpk"), "rpk of " + name);
            return dir;
        }

        public static LicenseInformation License(string dir, string serial, params string[] products)
        {
            var data = new LicenseInformation { Issuer = "Issuer", SerialNumber = serial, CreationDate = "2026-03-15" };
            foreach (string product in products)
            {
                var licensed = new ProductLicense { ProductName = product, ProductVersion = "1.0", ProductId = Ns + product };
                licensed.Features.Add(new ProductLicenseFeatureInfo(Ns + "ALL/" + product + "/X", "X"));
                data.Products.Add(licensed);
            }
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, serial + ".rlf");
            LicenseWriter.WriteLicense(path, LicenseFileCreationType.Plain, data, TestCert.Make("Licensor"));
            return new LicenseInformation(path);
        }

        /// <summary>A system of the given products and licence with the settings a SettingsManager makes of them.</summary>
        public static ControllerSystem2 System(string name, IEnumerable<ProductInformation> products, LicenseInformation license)
        {
            var system = new ControllerSystem2(name, "made by the test");
            foreach (ProductInformation product in products)
            {
                system.AddProduct(product);
            }
            system.AddLicense(license);
            var manager = new SettingsManager(products, new[] { license });
            // The base product needs a selected option for system.xml; the manifest feature parser
            // reads hidden names, so the feature is put in as OptionManager's tests do.
            OptionManager.ProductManifestReader reader = manager.GetSettings2.OptionMngrObject.ManifestReaders
                .Single(r => r.ProductInfo.Name == "RobotWare");
            var feature = (OptionManager.FeatureInformation)Activator.CreateInstance(typeof(OptionManager.FeatureInformation), true);
            feature.Id = "IRC.robotware.sys";
            feature.Name = "SYS";
            feature.Classification = OptionManager.FeatureType.System;
            feature.MaximumUsage = 1;
            ((List<OptionManager.FeatureInformation>)reader.FeaturesInfo).Add(feature);
            manager.RawSetOption(new OptionManager.SystemOption { OptionID = feature.Id });
            system.SelectedSettings2 = manager.GetSettings2;
            return system;
        }
    }
}
