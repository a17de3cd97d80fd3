using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.RIM;
using Tests.SoldeVex;
using Xunit;

namespace Tests.Controllers
{
    public class VirtualControllerTests
    {
        [Fact]
        public void VirtualControllerIsCreatedReadValidatedAndModified()
        {
            string root = TestCert.TempDir();
            string search = Path.Combine(root, "distributions");
            ControllerData.Distribution(search, "IRC.robotware", "RobotWare", "7.1.0", "RobotWare");
            ControllerData.Distribution(search, "IRC.weld", "Weld", "1.0", "AddIn");
            var products = ProductDistributionFinder.GetProductInformationFromDistribution(search).ToList();
            LicenseInformation license = ControllerData.License(Path.Combine(root, "licences"), "12-3456", "RobotWare", "Weld");
            string controllers = Directory.CreateDirectory(Path.Combine(root, "controllers")).FullName;
            string installed = Directory.CreateDirectory(Path.Combine(root, "products")).FullName;

            new RobInstallManager().CreateVirtualController2(ControllerData.System("Cell1", products, license), controllers, installed);

            ControllerId id = new RobInstallManager().FindVirtualControllers(controllers).Single();
            Assert.Equal(Path.Combine(controllers, "Cell1"), id.Uri);
            IController2 vc = new RobInstallManager().Connect2(id);
            ControllerSystem2 read = vc.GetSystemInformation2("Cell1");
            Assert.Equal(new[] { "RobotWare", "Weld" }, read.GetProducts().Select(p => p.ProductIdentity.Name).OrderBy(n => n));
            Assert.Equal("12-3456", read.GetLicenses().Single().SerialNumber);
            Assert.Equal(new[] { "RobotWare", "Weld" }, read.SelectedSettings2.Products.Select(p => p.ProductIdentity.Name).OrderBy(n => n));
            Assert.Equal(Status.Okay, vc.ValidateControllerSystem("Cell1").Single().StatusError);

            ControllerSystem2 modified = ControllerData.System("Cell1", products.Where(p => p.ProductIdentity.Name == "RobotWare"), read.GetLicenses().Single());
            vc.ModifySystem(modified);
            Assert.Equal(new[] { "RobotWare" }, vc.GetSystemInformation2("Cell1").GetProducts().Select(p => p.ProductIdentity.Name));
        }
    }
}
