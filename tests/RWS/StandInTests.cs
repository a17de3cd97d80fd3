using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.RWS.Http;
using DRAVEVIO.Robotics.RWS.Xhtml;
using DRAVEVIO.Robotics.RWS.Xhtml.Forms;
using DRAVEVIO.Robotics.RWS.Xhtml.Parser;
using RwsStandIn;
using Xunit;

namespace Tests.RWS
{
    public sealed class StandInTests : IAsyncLifetime
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "rws-" + Guid.NewGuid().ToString("N"));
        private StandInServer server;

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(root);
            File.WriteAllLines(Path.Combine(root, "users.txt"), new[] { "admin:pw:1:UAS_FILE_ACCESS_READ_WRITE", "guest:pw:2:UAS_READ" });
            server = await StandInServer.StartAsync(root, 0);
        }

        public async Task DisposeAsync()
        {
            await server.DisposeAsync();
            Directory.Delete(root, true);
        }

        [Fact]
        public async Task FormSubmitPostsToTheParsedAction()
        {
            var client = new RwsHttpClient("127.0.0.1", server.Port, "admin", "pw", false);
            AppState app = XHTMLAppStateParser.ToAppState("<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><base href=\"https://127.0.0.1:" + server.Port
                + "/\"/></head><body><div class=\"state\"><form id=\"mk\" action=\"fileservice/temp/create\" method=\"post\"><input type=\"text\" name=\"fs-newname\" value=\"pkg\"/></form></div></body></html>");
            Form form = ((FormResourceState)app.State).GetFormCollection().GetForm("mk");

            IResponse response = await form.Submit(client);

            Assert.Equal(HttpStatusCode.Created, response.GetStatus());
            Assert.True(Directory.Exists(Path.Combine(root, "disk", "temp", "pkg")));
        }
    }
}
