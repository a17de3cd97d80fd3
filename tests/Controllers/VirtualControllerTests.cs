/*
 * Tests virtual controllers, which are folders on disk. CreateVirtualController2 or
 * CreateVirtualController writes a system folder under a controllers directory.
 * FindVirtualControllers finds it again as a ControllerId whose Uri is that folder, and Connect2
 * or Connect opens it for reading, validating, modifying and renaming. Each test builds its
 * products, licences, controllers folder and installed-products folder under its own temporary
 * root. The tests also check the files written into a controller folder and that a controller
 * moved to the newer licence layout can still be modified.
 */
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.RIM;
using Tests.SoldeVex;
using Xunit;

#pragma warning disable CS0618 // the older IController methods are jobs too
namespace Tests.Controllers
{
    // SettingsManager's RoboticsOption keeps the selection in static state that every new one clears.
    [Collection("RoboticsOption")]
    public class VirtualControllerTests
    {
        /// <summary>
        /// Creates one virtual controller, reads it through both interfaces, validates and modifies
        /// it, then checks that a second controller with the same system name is read from its own
        /// folder.
        /// </summary>
        [Fact]
        public void VirtualControllerIsCreatedReadValidatedAndModified()
        {
            string root = TestCert.TempDir();
            var products = ControllerData.Products(Path.Combine(root, "distributions"));
            LicenseInformation license = ControllerData.License(Path.Combine(root, "licences"), "12-3456", "RobotWare", "Weld");
            string controllers = Directory.CreateDirectory(Path.Combine(root, "controllers")).FullName;
            // The controller folders go under the first directory and installed products under the
            // second; both are passed to the create call separately.
            string installed = Directory.CreateDirectory(Path.Combine(root, "products")).FullName;

            // The cast to VCController exposes SysXmlPath and SettingsPath, which are checked
            // together as one tuple.
            var created = (VCController)new RobInstallManager().CreateVirtualController2(ControllerData.System("Cell1", products, license), controllers, installed);
            Assert.Equal((Path.Combine(controllers, "Cell1", "system.xml"), Path.Combine(controllers, "Cell1", "internal", "controller.rsf")), (created.SysXmlPath, created.SettingsPath));

            // Single requires exactly one controller in the folder, the one just created.
            ControllerId id = new RobInstallManager().FindVirtualControllers(controllers).Single();
            Assert.Equal(Path.Combine(controllers, "Cell1"), id.Uri);
            var manager = new RobInstallManager();
            // This manager is kept so the second controller can later be found and opened through
            // it as well.
            IController2 vc = manager.Connect2(id);
            ControllerSystem2 read = vc.GetSystemInformation2("Cell1");
            // Unlike a system on a network controller, the virtual controller's products include
            // no BootServer.
            Assert.Equal(new[] { "RobotWare", "Weld", "WeldArc" }, read.GetProducts().Select(p => p.ProductIdentity.Name).OrderBy(n => n));
            Assert.Equal("12-3456", read.GetLicenses().Single().SerialNumber);
            Assert.Equal(new[] { "RobotWare", "Weld", "WeldArc" }, read.SelectedSettings2.Products.Select(p => p.ProductIdentity.Name).OrderBy(n => n));
            // ValidateControllerSystem returns one result, and its status must be Okay.
            Assert.Equal(Status.Okay, vc.ValidateControllerSystem("Cell1").Single().StatusError);
            ControllerSystem older = ((IController)vc).GetSystemInformation("Cell1");
            ControllerData.AssertSequence(older.GetProducts(), older.SelectedSettings.Products.Select(p => p.Id));

            // A controller of the newer layout keeps its licences in internal/CtrlData/license.
            Directory.CreateDirectory(Path.Combine(id.Uri, "internal", "CtrlData"));
            // The licence folder is moved before ModifySystem, so the modification must work with
            // the newer layout.
            Directory.Move(Path.Combine(id.Uri, "internal", "license"), Path.Combine(id.Uri, "internal", "CtrlData", "license"));
            read.RemoveProduct(read.GetProducts().Single(p => p.ProductIdentity.Name == "Weld"));
            // The 12-3456 licence is replaced by one with serial 12-7890 that covers only
            // RobotWare.
            read.RemoveLicense(read.GetLicenses().Single());
            LicenseInformation other = ControllerData.License(Path.Combine(root, "licences"), "12-7890", "RobotWare");
            read.AddLicense(other);
            // The settings are rebuilt from the products left after Weld was removed, using a
            // fresh LicenseInformation made from the new licence's path.
            read.SelectedSettings2 = ControllerData.Settings(read.GetProducts(), new LicenseInformation(other.Path));
            vc.ModifySystem(read);
            ControllerSystem2 modified = vc.GetSystemInformation2("Cell1");
            // WeldArc survives the removal of Weld, as it does on a network controller.
            Assert.Equal(new[] { "RobotWare", "WeldArc" }, modified.GetProducts().Select(p => p.ProductIdentity.Name).OrderBy(n => n));
            Assert.Equal("12-7890", modified.GetLicenses().Single().SerialNumber);

            // A controller of the same system name elsewhere is read as itself, through the same manager too.
            string elsewhere = Directory.CreateDirectory(Path.Combine(root, "elsewhere")).FullName;
            // Built from only the first product, this controller's system.xml lies under the
            // elsewhere folder, not under controllers.
            IController2 second = new RobInstallManager().CreateVirtualController2(ControllerData.System("Cell1", products.Take(1), new LicenseInformation(license.Path)), elsewhere, installed);
            Assert.Equal(Path.Combine(elsewhere, "Cell1", "system.xml"), second.GetSystemInformation2("Cell1").Information.SystemXMLPath);
            second = manager.Connect2(manager.FindVirtualControllers(elsewhere).Single());
            // Reopened through the first manager, this Cell1 lists only RobotWare, so it is not
            // mixed up with the first Cell1, which holds RobotWare and WeldArc.
            Assert.Equal(new[] { "RobotWare" }, second.GetSystemInformation2("Cell1").GetProducts().Select(p => p.ProductIdentity.Name));
        }

        /// <summary>
        /// Renames a virtual controller's system, finds it under the new name, then deletes the
        /// controller.
        /// </summary>
        [Fact]
        public void VirtualControllerIsRenamedAndDeleted()
        {
            string root = TestCert.TempDir();
            var products = ControllerData.Products(Path.Combine(root, "distributions")).Take(1);
            LicenseInformation license = ControllerData.License(Path.Combine(root, "licences"), "12-3456", "RobotWare");
            string controllers = Directory.CreateDirectory(Path.Combine(root, "controllers")).FullName;
            var manager = new RobInstallManager();
            IController2 vc = manager.CreateVirtualController2(ControllerData.System("Cell1", products, license), controllers,
                Directory.CreateDirectory(Path.Combine(root, "products")).FullName);
            // Creation progress is looked up by system name on the manager that created the
            // controller.
            Assert.Equal(ProgressStatus.Completed, manager.GetVCCreationProgress("Cell1").ProgressStatus);

            // The argument order is new name, then old name.
            Assert.Equal(RestartMode.IStart, vc.RenameSystem("Cell2", "Cell1"));
            ControllerId id = manager.FindVirtualControllers(controllers).Single();
            // After the rename, the ControllerId found on disk carries the new system name.
            Assert.Equal("Cell2", id.Name);
            Assert.Equal(Status.Okay, manager.Connect2(id).ValidateControllerSystem("Cell2").Single().StatusError);
            // DeleteVirtualController removes the folder, so nothing is found in the controllers
            // directory afterwards.
            manager.DeleteVirtualController(id);
            Assert.Empty(manager.FindVirtualControllers(controllers));
        }

        /// <summary>
        /// Builds a controller through the older ControllerSystem and CreateVirtualController path,
        /// with features chosen by hand in a SettingsManager.
        /// </summary>
        [Fact]
        public void OlderVirtualControllerIsCreatedAndRead()
        {
            string root = TestCert.TempDir();
            var products = ControllerData.Products(Path.Combine(root, "distributions"));
            // This licence covers WeldArc as well, since the test selects a WeldArc feature.
            string license = ControllerData.License(Path.Combine(root, "licences"), "12-3456", "RobotWare", "Weld", "WeldArc").Path;
            string controllers = Directory.CreateDirectory(Path.Combine(root, "controllers")).FullName;
            var system = new ControllerSystem("Cell1", "made by the test");
            products.ForEach(system.AddProduct);
            system.AddLicense(new LicenseInformation(license));
            SettingsManager manager = ControllerData.Manager(products, new LicenseInformation(license));
            // The base feature is selected with the value 1 before the WeldArc feature is added.
            manager.SetFeature(new Feature(ControllerData.BaseFeature, 1));
            // The id of WeldArc holds the id of Weld, so its feature id holds both.
            ControllerData.AddFeature(manager, "WeldArc", "IRC.weld.arc.x", "ARCX");
            // Only after AddFeature registers IRC.weld.arc.x can it be selected with SetFeature.
            manager.SetFeature(new Feature("IRC.weld.arc.x", 1));
            system.SelectedSettings = manager.GetSettings;

            new RobInstallManager().CreateVirtualController(system, controllers, Directory.CreateDirectory(Path.Combine(root, "products")).FullName);
            // The display name ARCX appears as exactly one OPTION header in key.id and on exactly
            // one line of system.xml.
            Assert.Single(File.ReadAllLines(Path.Combine(controllers, "Cell1", "internal", "key.id")), l => l.Contains("OPTION ARCX"));
            Assert.Single(File.ReadAllLines(Path.Combine(controllers, "Cell1", "system.xml")), l => l.Contains("ARCX"));

            IController vc = new RobInstallManager().Connect(new RobInstallManager().FindVirtualControllers(controllers).Single());
            ControllerSystem read = vc.GetSystemInformation("Cell1");
            Assert.Equal(new[] { "RobotWare", "Weld", "WeldArc" }, read.GetProducts().Select(p => p.ProductIdentity.Name).OrderBy(n => n));
            // The selected features read back keep their order: the base feature first, then
            // IRC.weld.arc.x.
            Assert.Equal(new[] { ControllerData.BaseFeature, "IRC.weld.arc.x" }, read.SelectedSettings.Features.Select(f => f.FeatureId));

            // A new add-in beside the two installed ones is validated with them.
            ControllerData.Distribution(Path.Combine(root, "more"), "IRC.spot", "Spot", "1.0", "AddIn");
            // The test passes only if ValidateControllerSettings does not throw for the new Spot
            // add-in together with Cell1's installed products.
            RobInstallManagerUtility.ValidateControllerSettings(vc, ProductDistributionFinder.GetProductInformationFromDistribution(Path.Combine(root, "more")), null, "Cell1");
        }
    }
}
