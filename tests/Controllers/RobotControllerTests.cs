/*
 * Drives controllers reached over an IP endpoint through RobInstallManager, checking how systems
 * are created, listed, read, modified, renamed and deleted, and how the boot server is upgraded.
 * Each test makes its own temporary root. It points RIM_STANDIN_CONTROLLER_DIR at a controller
 * folder inside that root and builds product distributions and a licence there through
 * ControllerData. After that, controller state carries from call to call: the active system, the
 * last restart and the boot-server version decide what later calls return or throw. Casts to
 * IController check that the older API reads the same systems as IController2.
 */
using System;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.RIM;
using Tests.SoldeVex;
using Xunit;

#pragma warning disable CS0618 // the older IController methods are jobs too

namespace Tests.Controllers
{
    // Runs against the Python stand-in of the controller layer, whose controller disk the setting
    // RIM_STANDIN_CONTROLLER_DIR puts in the test's folder. SettingsManager's RoboticsOption keeps
    // the selection in static state that every new one clears.
    [Collection("RoboticsOption")]
    public class RobotControllerTests
    {
        /// <summary>
        /// Walks one controller through a system's whole life and checks that deleting the active
        /// system is refused.
        /// </summary>
        [Fact]
        public void SystemIsCreatedListedReadAndDeletedButNotWhileActive()
        {
            string root = TestCert.TempDir();
            // The folder is set before any connection is made, so the Connect2 below reaches a
            // controller under this test's own root.
            Environment.SetEnvironmentVariable("RIM_STANDIN_CONTROLLER_DIR", Path.Combine(root, "controller"));
            var products = ControllerData.Products(Path.Combine(root, "distributions"));
            // The licence has serial 12-3456 and covers RobotWare and Weld; only its file path is
            // kept and wrapped in a new LicenseInformation for each system.
            string license = ControllerData.License(Path.Combine(root, "licences"), "12-3456", "RobotWare", "Weld").Path;
            IController2 rc = new RobInstallManager().Connect2(new ControllerEndpoint { IPAddress = "127.0.0.1" }, new LogOnCredential("Admin", "pw"));

            // The controller starts in its boot server, so the new system is selected at once.
            Assert.Equal(RestartMode.IStart, rc.CreateSystem(ControllerData.System("CellA", products, new LicenseInformation(license))));
            Assert.Contains("CellA", rc.GetSystemNames());
            Assert.Equal("CellA", rc.GetActiveSystem());
            ControllerSystem2 read = rc.GetSystemInformation2("CellA");
            // The products read back include BootServer, but the selected settings below list only
            // the three others. Both lists are sorted by name, so their order is not part of the
            // check.
            Assert.Equal(new[] { "BootServer", "RobotWare", "Weld", "WeldArc" }, read.GetProducts().Select(p => p.ProductIdentity.Name).OrderBy(n => n));
            Assert.Equal("12-3456", read.GetLicenses().Single().SerialNumber);
            Assert.Equal(new[] { "RobotWare", "Weld", "WeldArc" }, read.SelectedSettings2.Products.Select(p => p.ProductIdentity.Name).OrderBy(n => n));
            ControllerSystem older = ((IController)rc).GetSystemInformation("CellA");
            // The same system is read again through the older IController interface, and
            // ControllerData.AssertSequence checks its products against the product ids in its
            // selected settings.
            ControllerData.AssertSequence(older.GetProducts(), older.SelectedSettings.Products.Select(p => p.Id));

            // Creating a second system makes it the active one, which is what allows CellA to be
            // deleted next.
            rc.CreateSystem(ControllerData.System("CellB", products, new LicenseInformation(license)));
            Assert.Equal("CellB", rc.GetActiveSystem());
            // CellA is deleted through the ControllerSystem2 read earlier, not by name.
            rc.DeleteSystem(read);
            Assert.Equal(new[] { "CellB" }, rc.GetSystemNames());
            // CellB is still active, so deleting it throws ActiveSystemException. The list is
            // checked again afterwards to show that the failed call removed nothing.
            Assert.Throws<ActiveSystemException>(() => rc.DeleteSystem(rc.GetSystemInformation2("CellB")));
            Assert.Equal(new[] { "CellB" }, rc.GetSystemNames());
            // A new connection finds the system before its names are listed.
            IController again = new RobInstallManager().Connect(new ControllerEndpoint { IPAddress = "127.0.0.1" }, new LogOnCredential("Admin", "pw"));
            // Weld's identity is taken from the same product list the system was created from, and
            // Uninstall on CellB reports true.
            Assert.True(new ProductInstallationManager(again, "CellB").Uninstall(products.Single(p => p.ProductIdentity.Name == "Weld").ProductIdentity));
        }

        /// <summary>
        /// Two endpoints on the same host are separate controllers, so a system name used on both
        /// gets a distinct id on each.
        /// </summary>
        [Fact]
        public void SystemsOfOneNameOnTwoControllersAreReadEachFromItsOwn()
        {
            string root = TestCert.TempDir();
            Environment.SetEnvironmentVariable("RIM_STANDIN_CONTROLLER_DIR", Path.Combine(root, "controller"));
            var products = ControllerData.Products(Path.Combine(root, "distributions")).Take(1).ToList();
            string license = ControllerData.License(Path.Combine(root, "licences"), "12-3456", "RobotWare").Path;
            var credential = new LogOnCredential("Admin", "pw");
            IController2 first = new RobInstallManager().Connect2(new ControllerEndpoint { IPAddress = "127.0.0.1" }, credential);
            first.CreateSystem(ControllerData.System("Cell", products, new LicenseInformation(license)));
            string firstId = first.GetSystemInformation2("Cell").Information.Id;
            IController2 second = new RobInstallManager().Connect2(new ControllerEndpoint { IPAddress = "::1" }, credential);
            Assert.Empty(second.GetSystemNames());
            Assert.Equal(new[] { "Cell" }, first.GetSystemNames());
            second.CreateSystem(ControllerData.System("Cell", products, new LicenseInformation(license)));

            // Different ids show that each read of Cell went to its own controller.
            Assert.NotEqual(firstId, second.GetSystemInformation2("Cell").Information.Id);
        }

        /// <summary>
        /// Modifies and renames the active system, upgrades its boot server, and checks which
        /// restart each call asks for.
        /// </summary>
        [Fact]
        public void ActiveSystemIsModifiedRenamedAndItsBootServerUpgraded()
        {
            string root = TestCert.TempDir();
            Environment.SetEnvironmentVariable("RIM_STANDIN_CONTROLLER_DIR", Path.Combine(root, "controller"));
            var products = ControllerData.Products(Path.Combine(root, "distributions"));
            string license = ControllerData.License(Path.Combine(root, "licences"), "12-3456", "RobotWare", "Weld").Path;
            IController2 rc = new RobInstallManager().Connect2(new ControllerEndpoint { IPAddress = "127.0.0.1" }, new LogOnCredential("Admin", "pw"));
            rc.CreateSystem(ControllerData.System("CellA", products, new LicenseInformation(license)));
            // Progress is already Completed when CreateSystem returns.
            Assert.Equal(ProgressStatus.Completed, rc.GetSystemProgress("CellA").ProgressStatus);
            // Settings whose first product is not on the controller are not reported as applied.
            string newer = ControllerData.Distribution(Path.Combine(root, "newer"), "IRC.robotware", "RobotWare", "7.2.0", "RobotWare");
            // Skip(1) drops the first product and Prepend puts the 7.2.0 RobotWare manifest from
            // the newer distribution in its place, at the front.
            var notInstalled = products.Skip(1).Prepend(new ProductInformation(Directory.GetFiles(newer, "*.rmf").Single()));
            Assert.Throws<InternalSystemException>(() => ((RobotController)rc).UpdateSettings(ControllerData.Settings(notInstalled, new LicenseInformation(license)), "CellA", true, false));
            // An I-start follows the rejected update before the system is read and changed again.
            rc.RestartController(RestartMode.IStart);

            ControllerSystem2 system = rc.GetSystemInformation2("CellA");
            // Only Weld is removed; WeldArc stays on the system, as the product check after
            // ModifySystem shows.
            system.RemoveProduct(system.GetProducts().Single(p => p.ProductIdentity.Name == "Weld"));
            // The settings are rebuilt from the remaining products with the boot server left out.
            system.SelectedSettings2 = ControllerData.Settings(system.GetProducts().Where(p => p.ProductType != ProductType.BootServer), new LicenseInformation(license));
            Assert.Equal(RestartMode.IStart, rc.ModifySystem(system));
            Assert.Equal(new[] { "BootServer", "RobotWare", "WeldArc" }, rc.GetSystemInformation2("CellA").GetProducts().Select(p => p.ProductIdentity.Name).OrderBy(n => n));
            // RenameSystem takes the new name first and the old name second, and the active system
            // follows the rename.
            Assert.Equal(RestartMode.IStart, rc.RenameSystem("CellB", "CellA"));
            Assert.Equal("CellB", rc.GetActiveSystem());

            string bootServer = ControllerData.Distribution(Path.Combine(root, "bootserver"), "IRC.bootserver", "BootServer", "7.5", "BootServer");
            // The upgrade request is a ControllerSystem2 named after the active system with an
            // empty description, and it holds only the 7.5 boot-server product.
            var upgrade = new ControllerSystem2("CellB", "");
            upgrade.AddProduct(new ProductInformation(Directory.GetFiles(bootServer, "*.rmf").Single()));
            Assert.Equal(RestartMode.XStart, rc.UpgradeBootServer(upgrade));
            // The new boot-server version is reported straight after UpgradeBootServer returns
            // XStart, with no restart in between.
            Assert.Equal("7.5", rc.GetSystemInformation2("CellB").GetProducts().Single(p => p.ProductType == ProductType.BootServer).ProductIdentity.Version);
            // Outside the boot server, a system whose RobotWare the boot server covers asks for an X-start first.
            Assert.Equal(RestartMode.XStart, rc.CreateSystem(ControllerData.System("CellC", products, new LicenseInformation(license))));
            // When CreateSystem answers XStart, the system is not created.
            Assert.DoesNotContain("CellC", rc.GetSystemNames());
            rc.RestartController(RestartMode.XStart);
            // After the X-start, the same call creates CellC and returns IStart.
            Assert.Equal(RestartMode.IStart, rc.CreateSystem(ControllerData.System("CellC", products, new LicenseInformation(license))));
            rc.CleanUpResources();
            // CleanUpResources must remove every folder that the controller provider listed in
            // cleanUpPaths.
            Assert.All(((RobotController)rc).ctrlProvider.cleanUpPaths, p => Assert.False(Directory.Exists(p)));
        }
    }
}
