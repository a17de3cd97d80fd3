/*
 * Tests OptionManager's FileGenerator, which writes a controller's settings file (.rsf), its
 * system.xml and its key.id from selected features and a RoboticsOption. The constructor fills a
 * RoboticsOption with a base product, a weld add-in and three features, two of which have key-data
 * templates containing <RobotNumber>. The settings file is read back through ProductSettingsReader
 * and system.xml through XPath, while key.id is compared as exact text, so these tests pin the
 * output format. Input with no base product, or with no features and no products, must throw
 * ArgumentException.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using OptionManager;
using Xunit;

namespace Tests.OptionManager
{
    [Collection("RoboticsOption")]
    public class FileGeneratorTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder and its own
        /// RoboticsOption.
        /// </summary>
        private readonly string folder = TestManifest.NewFolder();
        private readonly RoboticsOption option = new RoboticsOption();

        public FileGeneratorTests()
        {
            option.AddProduct(TestManifest.Write(folder, "base.rmf", TestManifest.Xml("dravevio.base", "Base", "6.12", "base")));
            option.AddProduct(TestManifest.Write(folder, "weld.rmf", TestManifest.Xml("dravevio.weld", "Weld", "2.1.0", "AddIn")));
            // The number is the product index, with 0 for base. With robot number 0, this System
            // feature still produces sys.1 and ABC1 in key.id, and the unique: template becomes
            // UniqueKey.
            TestManifest.AddFeature(option, 0, "dravevio.base.sys", FeatureType.System, ("sys.<RobotNumber>", "unique:ABC<RobotNumber>"));
            // For robot 2, the software: pair gives SoftwareKey K1, and the plain template gives
            // arm.2 with KeyData PLAIN2.
            TestManifest.AddFeature(option, 0, "dravevio.base.arm", FeatureType.Robot, ("arm", "software: K1"), ("arm.<RobotNumber>", "PLAIN<RobotNumber>"));
            TestManifest.AddFeature(option, 1, "dravevio.weld.torch", FeatureType.Robot);
        }

        private static List<Feature> BaseFeatures()
        {
            // The arm feature is selected twice, once for robot 2 and once for robot 4.
            return new List<Feature> { new Feature("dravevio.base.sys", 0), new Feature("dravevio.base.arm", 2), new Feature("dravevio.base.arm", 4) };
        }

        [Fact]
        public void SettingsFileIsReadBack()
        {
            string path = Path.Combine(folder, "controller.rsf");
            var selected = BaseFeatures();
            selected.Add(new Feature("dravevio.weld.torch", 3));
            var products = new List<ProductId> { new ProductId("Base", "6.12", "dravevio.base"), new ProductId("Weld", "2.1.0", "dravevio.weld") };

            FileGenerator.GenerateSettingsFile(new SettingsFileInputData(path, selected, products, option));
            ProductSettingsReader reader = ProductSettingsReader.ProductSettingsFileReader(path);

            Assert.Equal(products.Select(p => (p.Name, p.Version, p.Id)), reader.SettingsProducts.Select(p => (p.Name, p.Version, p.Id)));
            // Features are read back in the order they were selected, each keeping its robot
            // number.
            Assert.Equal(selected.Select(f => (f.FeatureId, f.RobotNumber)), reader.SettingsFeatures.Select(f => (f.FeatureId, f.RobotNumber)));
            // With no display name given, the torch feature reads back with its id in upper case.
            Assert.Equal("DRAVEVIO.WELD.TORCH", reader.SettingsFeatures.Last().FeatureDisplayName);
        }

        [Fact]
        public void SystemFileNamesSystemAndProducts()
        {
            string path = Path.Combine(folder, "system.xml");
            // The RobotWareStr product type marks the base product; without one,
            // GenerateSystemFile refuses the input.
            var baseInfo = new SystemFileProductInfo(new SystemProductInfo { ProductInstallationPath = "/opt/base", ProductIdentity = new ProductId("Base", "6.12") }, BaseFeatures())
            { SystemFilePath = path, SystemName = "Cell1", LicenseSerialNumber = "12-3456", ProductType = global::OptionManager.Resources.RobotWareStr, RoboticsOptionObject = option };
            var weldInfo = new SystemFileProductInfo(new SystemProductInfo { ProductInstallationPath = "/opt/weld", ProductIdentity = new ProductId("Weld", "2.1.0") }, new List<Feature> { new Feature("dravevio.weld.torch", 3) })
            { SystemFilePath = path, SystemName = "Cell1", LicenseSerialNumber = "12-3456", ProductType = "AddIn", RoboticsOptionObject = option };

            FileGenerator.GenerateSystemFile(new List<SystemFileProductInfo> { baseInfo, weldInfo });

            var doc = new XmlDocument();
            doc.Load(path);
            Assert.Equal("Cell1", doc.SelectSingleNode("/SystemProperties/SystemName").InnerText);
            Assert.Equal("12-3456", doc.SelectSingleNode("/SystemProperties/SerialNumber").InnerText);
            Assert.Equal(new[] { "Base", "Weld" }, doc.SelectNodes("/SystemProperties/Software/media/@Name").Cast<XmlNode>().Select(n => n.Value));
            // System options, then one section per robot, then one per other product.
            Assert.Equal(new[] { "", "Robot2", "Robot4", "Weld" }, doc.SelectNodes("/SystemProperties/Feature").Cast<XmlNode>().Select(n => n.SelectSingleNode("Controller")?.InnerText ?? ""));
            Assert.Equal(new[] { "DRAVEVIO.BASE.SYS", "DRAVEVIO.BASE.ARM", "DRAVEVIO.BASE.ARM", "DRAVEVIO.WELD.TORCH" },
                doc.SelectNodes("/SystemProperties/Feature/Option/@Name").Cast<XmlNode>().Select(n => n.Value));
        }

        [Fact]
        public void KeyIdHoldsEachFeaturesKeyData()
        {
            string path = Path.Combine(folder, "key.id");
            var input = new KeyIdFileInputData(new List<ProductSelectedOptionsInfo> { new ProductSelectedOptionsInfo(BaseFeatures(), new ProductId("Base", "6.12", "dravevio.base"), "") })
            { KeyIdFilePath = path, RoboticsOptionObject = option };

            FileGenerator.GenerateKeyIdFile(input);

            // Each option block starts with a blank line and a header and is followed by its
            // component lines; the arm block is repeated once for each selected robot.
            Assert.Equal(
                "\n================ START OF OPTION DRAVEVIO.BASE.SYS\n\nComponent sys.1 UniqueKey ABC1\n" +
                "\n================ START OF OPTION DRAVEVIO.BASE.ARM\n\nComponent arm SoftwareKey K1\nComponent arm.2 KeyData PLAIN2\n" +
                "\n================ START OF OPTION DRAVEVIO.BASE.ARM\n\nComponent arm SoftwareKey K1\nComponent arm.4 KeyData PLAIN4\n",
                File.ReadAllText(path));
        }

        [Fact]
        public void GeneratorsRefuseIncompleteInput()
        {
            // The only product is an AddIn, so there is no base product.
            var noBase = new SystemFileProductInfo(new SystemProductInfo { ProductIdentity = new ProductId("Weld", "2.1.0") }, BaseFeatures())
            { SystemFilePath = Path.Combine(folder, "s.xml"), SystemName = "Cell1", LicenseSerialNumber = "1", ProductType = "AddIn", RoboticsOptionObject = option };
            Assert.Throws<System.ArgumentException>(() => FileGenerator.GenerateSystemFile(new List<SystemFileProductInfo> { noBase }));
            // A settings file with no features and no products is refused as well.
            Assert.Throws<System.ArgumentException>(() => FileGenerator.GenerateSettingsFile(new SettingsFileInputData(Path.Combine(folder, "c.rsf"), new List<Feature>(), new List<ProductId>(), option)));
        }
    }
}
