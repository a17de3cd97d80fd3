/*
 * Integration tests of UpdateControllerSystem, RwsHttpClient and the XHTML Form against a web
 * service started over a temp folder. InitializeAsync writes a users file and starts the server,
 * and DisposeAsync stops it and deletes the folder. xUnit runs both around each test on a fresh
 * instance, so no test sees another's files. Each test puts files under root/disk, connects, and
 * checks what the client reads from or writes to those folders: products and settings, operation
 * mode, package upload and the update after it, refused uploads and a form post.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.RIM;
using DRAVEVIO.Robotics.RWS.Xhtml.Parser;
using DRAVEVIO.Robotics.RWS.Xhtml.Forms;
using DRAVEVIO.Robotics.RWS.Xhtml;
using DRAVEVIO.Robotics.RWS.Http;
using RwsStandIn;
using Tests.RIM;
using Xunit;

namespace Tests.RWS
{
    /// <summary>UpdateControllerSystem and Form against the stand-in web service (stubs/RwsStandIn).</summary>
    public sealed class ControllerWebServiceTests : IAsyncLifetime
    {
        /// <summary>
        /// Unique per instance, as each test gets its own instance and server.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "rws-" + Guid.NewGuid().ToString("N"));
        private StandInServer server;

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(root);
            // admin holds UAS_FILE_ACCESS_READ_WRITE, guest only UAS_READ; both have password pw,
            // which Connect sends.
            File.WriteAllLines(Path.Combine(root, "users.txt"), new[] { "admin:pw:1:UAS_READ,UAS_FILE_ACCESS_READ_WRITE", "guest:pw:2:UAS_READ" });
            // The server works on this root; tests reach it through server.Port.
            server = await StandInServer.StartAsync(root, 0, 100000);
        }

        public async Task DisposeAsync()
        {
            // The server stops before its folder is deleted.
            await server.DisposeAsync();
            Directory.Delete(root, true);
        }

        private async Task<UpdateControllerSystem> Connect(string user)
        {
            var system = new UpdateControllerSystem();
            // Success returns true; refused logins throw instead, as the next test shows.
            Assert.True(await system.ConnectToController("127.0.0.1", user, "pw", server.Port));
            return system;
        }

        [Fact]
        public async Task ConnectNeedsTheFileAccessGrant()
        {
            await Connect("admin");
            // guest has the right password but only UAS_READ, and is refused.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Connect("guest"));
            var refused = await Assert.ThrowsAsync<UnauthorizedAccessException>(() => new UpdateControllerSystem().ConnectToController("127.0.0.1", "admin", "wrong", server.Port));
            // A wrong password gives the same exception type, with the user name in its message.
            Assert.Contains("admin", refused.Message);
        }

        [Fact]
        public async Task ReadsTheControllersProductsAndSettings()
        {
            // The server's system folder, from which the controller's products are read.
            string system = Path.Combine(root, "disk", "system");
            RimData.Manifest(system, "IRC.a", "AddA", "1.0");
            RimData.Manifest(system, "IRC.b", "AddB", "2.0");
            File.WriteAllText(Path.Combine(system, "controller.rsf"), "<Settings Version='2.0'><Products>"
                + "<Product Name='AddB' Version='2.0' Id='IRC.b' InstallationSequence='0' DistributionName='Dist' DistributionVersion='3.0'><Features/></Product>"
                + "<Product Name='AddA' Version='1.0' Id='IRC.a' InstallationSequence='1'><Features><Feature Id='IRC.a.sys' Option='Sys' Robot=''/></Features></Product>"
                + "</Products></Settings>");
            UpdateControllerSystem updater = await Connect("admin");

            ControllerSystem2 controller = await updater.GetControllerInformation();

            // IRC.b's distribution identity comes from DistributionName and DistributionVersion as
            // Dist_3.0; IRC.a has none, so only its id and InstallationSequence show.
            Assert.Equal(new[] { "IRC.a:1", "IRC.b:0:Dist_3.0" }, controller.GetProducts().OrderBy(p => p.Id)
                .Select(p => p.Id + ":" + p.InstallationSequence + (p.DistributionIdentity == null ? "" : ":" + p.DistributionIdentity)));
            // IRC.a's single feature becomes the one selected option.
            Assert.Equal("IRC.a.sys", controller.SelectedSettings2.Options.Single().OptionID);

            // a controller without settings still gives its products
            File.Delete(Path.Combine(system, "controller.rsf"));
            // The count of 2 matches the two .rmf manifests written above.
            Assert.Equal(2, (await updater.GetControllerInformation()).GetProducts().Count());
        }

        [Fact]
        public async Task ReadsTheOperationMode()
        {
            // The mode is read from opmode.txt in root and returned unchanged.
            File.WriteAllText(Path.Combine(root, "opmode.txt"), "MANR");
            Assert.Equal("MANR", await (await Connect("admin")).GetControllerOperationMode());
        }

        [Fact]
        public async Task UploadsPackageWithSubfolderAndStartsUpdate()
        {
            string package = Path.Combine(root, "local", "pkg");
            Directory.CreateDirectory(Path.Combine(package, "sub"));
            File.WriteAllText(Path.Combine(package, "a.rmf"), "a");
            File.WriteAllText(Path.Combine(package, "sub", "b.rpk"), "b");
            // A second subfolder shows that folders after the first are uploaded too.
            Directory.CreateDirectory(Path.Combine(package, "sub2"));
            File.WriteAllText(Path.Combine(package, "sub2", "c.rpk"), "c");
            UpdateControllerSystem system = await Connect("admin");
            // Completed by the DownloadCompleted event; TrySetResult ignores any later raise.
            var ready = new TaskCompletionSource();
            system.DownloadCompleted += (s, e) => ready.TrySetResult();

            Assert.True(await system.UpdateSystem(package, 1));

            foreach (string file in new[] { "a.rmf", "sub/b.rpk", "sub2/c.rpk" })
            {
                // Each file lands under disk/temp/pkg, named after the package folder, with its
                // relative path kept.
                Assert.Equal(File.ReadAllText(Path.Combine(package, file)), File.ReadAllText(Path.Combine(root, "disk", "temp", "pkg", file)));
            }
            // the status timer follows the update to its end
            Assert.Same(ready.Task, await Task.WhenAny(ready.Task, Task.Delay(10000)));
            // After completion the package content is under disk/system, subfolders included.
            Assert.True(File.Exists(Path.Combine(root, "disk", "system", "sub2", "c.rpk")));
        }

        [Fact]
        public async Task FullControllerDiskIsReportedAsOutOfMemory()
        {
            string package = Path.Combine(root, "local", "big");
            Directory.CreateDirectory(package);
            File.WriteAllBytes(Path.Combine(package, "big.rpk"), new byte[200000]);
            UpdateControllerSystem system = await Connect("admin");

            Exception e = await Assert.ThrowsAnyAsync<Exception>(() => system.UpdateSystem(package, 1));

            // The failure reaches the caller wrapped; its innermost exception is
            // OutOfMemoryException.
            Assert.IsType<OutOfMemoryException>(e.GetBaseException());

            // any other refused upload fails too: a file left in the controller's temp folder where the package has a folder
            string pkg = Path.Combine(root, "local", "pkg");
            Directory.CreateDirectory(Path.Combine(pkg, "sub"));
            File.WriteAllText(Path.Combine(pkg, "sub", "b.rpk"), "b");
            Directory.CreateDirectory(Path.Combine(root, "disk", "temp", "pkg"));
            // A file named sub sits where the upload needs a folder named sub.
            File.WriteAllText(Path.Combine(root, "disk", "temp", "pkg", "sub"), "left");
            e = await Assert.ThrowsAnyAsync<Exception>(() => system.UpdateSystem(pkg, 1));
            // The same connection is reused after the first failure; this time the base
            // exception's message contains NotFound.
            Assert.Contains("NotFound", e.GetBaseException().Message);
        }

        [Fact]
        public async Task FormSubmitPostsToTheParsedAction()
        {
            var client = new RwsHttpClient("127.0.0.1", server.Port, "admin", "pw", false);
            // The base href points at the server, so the relative action resolves to its
            // fileservice URL.
            AppState app = XHTMLAppStateParser.ToAppState("<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><base href=\"https://127.0.0.1:" + server.Port
                + "/\"/></head><body><div class=\"state\"><form id=\"mk\" action=\"fileservice/temp/create\" method=\"post\"><input type=\"text\" name=\"fs-newname\" value=\"made\"/></form></div></body></html>");
            Form form = ((FormResourceState)app.State).GetFormCollection().GetForm("mk");

            // Submit posts the form's field fs-newname=made to that action.
            IResponse response = await form.Submit(client);

            Assert.Equal(HttpStatusCode.Created, response.GetStatus());
            // The Created status and the new folder under disk/temp show the post reached the
            // server.
            Assert.True(Directory.Exists(Path.Combine(root, "disk", "temp", "made")));
        }
    }
}
