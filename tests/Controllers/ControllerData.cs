using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DRAVEVIO.Robotics.RIM;
using SoldeVex;
using Tests.SoldeVex;
using Xunit;
using OM = OptionManager;

namespace Tests.Controllers
{
    /// <summary>Product distributions, a licence and a controller system made in the test.</summary>
    internal static class ControllerData
    {
        private const string Ns = "http://licensing.vendor.example/Products/";

        /// <summary>
        /// &lt;search&gt;/&lt;name&gt;/ with a signed &lt;name&gt;.rmf (no features, no categories) naming its one
        /// package &lt;name&gt;.rpk, and that package.
        /// </summary>
        public static string Distribution(string search, string id, string name, string version, string type)
        {
            string dir = Path.Combine(search, name);
            Directory.CreateDirectory(dir);
            var doc = new XmlDocument();
            doc.LoadXml($"<Product Id='{id}' Name='{name}' Version='{version}' VersionName='{name} {version}' CompanyUrl='' CreationDate='2026-01-02' " +
                $"Publisher='Pub' Copyright='C' Type='{type}'><ProductInformation ManifestVersion='1.1'/><Description>{name}</Description>" +
                $"<Family><Features><Feature Id='media'><Package Id='{name}.rpk'/></Feature></Features></Family></Product>");
            DSCreator.SignXML(doc, Path.Combine(dir, name + ".rmf"), TestCert.Make("Publisher"), null, null, FileType.Pub);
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
            system.SelectedSettings2 = Settings(products, new LicenseInformation(license.Path));
            return system;
        }

        public static Settings2 Settings(IEnumerable<ProductInformation> products, LicenseInformation license)
        {
            SettingsManager manager = Manager(products, license);
            manager.RawSetOption(new OM.SystemOption { OptionID = BaseFeature });
            return manager.GetSettings2;
        }

        public const string BaseFeature = "IRC.robotware.sys";

        /// <summary>A SettingsManager of the products and licence, the base product with the system feature BaseFeature.</summary>
        public static SettingsManager Manager(IEnumerable<ProductInformation> products, LicenseInformation license)
        {
            var manager = new SettingsManager(products, new[] { license });
            // The base product needs a selected option for system.xml.
            AddFeature(manager, "RobotWare", BaseFeature, "SYS");
            return manager;
        }

        /// <summary>
        /// A system feature of the named product; the manifest feature parser reads hidden names, so
        /// the feature is put in as OptionManager's tests do.
        /// </summary>
        public static void AddFeature(SettingsManager manager, string product, string id, string name)
        {
            OM.ProductManifestReader reader = manager.GetSettings2.OptionMngrObject.ManifestReaders
                .Single(r => r.ProductInfo.Name == product);
            var feature = (OM.FeatureInformation)Activator.CreateInstance(typeof(OM.FeatureInformation), true);
            feature.Id = id;
            feature.Name = name;
            feature.Classification = OM.FeatureType.System;
            feature.MinimumUsage = 0;
            feature.MaximumUsage = 1;
            ((List<OM.FeatureInformation>)reader.FeaturesInfo).Add(feature);
        }

        /// <summary>The base product and two add-ins, the id of the first containing the id of the second.</summary>
        public static List<ProductInformation> Products(string search)
        {
            ControllerData.Distribution(search, "IRC.robotware", "RobotWare", "7.1.0", "RobotWare");
            ControllerData.Distribution(search, "IRC.weld.arc", "WeldArc", "2.0", "AddIn");
            ControllerData.Distribution(search, "IRC.weld", "Weld", "1.0", "AddIn");
            var products = ProductDistributionFinder.GetProductInformationFromDistribution(search);
            return new[] { "RobotWare", "WeldArc", "Weld" }.Select(n => products.Single(p => p.ProductIdentity.Name == n)).ToList();
        }

        /// <summary>Each product's InstallationSequence is the place of its id in the settings.</summary>
        public static void AssertSequence(IEnumerable<ProductInformation> products, IEnumerable<string> settingsIds)
        {
            var ids = settingsIds.ToList();
            Assert.Equal(3, products.Count(p => p.InstallationSequence != null));
            Assert.All(products.Where(p => p.InstallationSequence != null), p => Assert.Equal(ids.IndexOf(p.Id), p.InstallationSequence));
        }
    }
}
