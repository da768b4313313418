/*
 * Starts a stub downstream server and the gateway once, on free loopback ports, then tests the
 * gateway over HTTP. The gateway's Swagger document, its UI script and its forwarding are each
 * tested, plus an exit code of 1 on duplicate scopes. Because the gateway is not awaited, requests
 * retry until it answers.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;
namespace IxvoLio.MicroService.Internal.ApiGateway.Tests
{
    public class GatewayTests
    {
        /// <summary>
        /// The static initializer runs once, so all tests share one gateway and one downstream
        /// server.
        /// </summary>
        static readonly string Gateway = StartGateway();

        static string Url()
        {
            // Port 0 lets the OS choose an unused port, which is read and then released for the
            // server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port;
        }

        static string StartGateway()
        {
            var downstream = Url();
            var service = WebApplication.Create(new[] { "--urls", downstream });
            service.Run(c => c.Response.WriteAsync("downstream " + c.Request.Path));
            service.StartAsync().Wait();
            var gateway = Url();
            // Main is not awaited, so the gateway keeps running in the background. Its
            // configuration comes only from these command-line arguments.
            _ = Program.Main(new[] { "--urls", gateway, "--AuthServer:Authority=http://auth", "--AuthServer:Scopes:0=inventory",
                "--ApiGateway:DownstreamOpenApis:0:Name=Orders", "--ApiGateway:DownstreamOpenApis:0:EndPoint=/orders/v1.json",
                "--ReverseProxy:Clusters:orders:Destinations:orders:Address=" + downstream });
            return gateway;
        }

        static async Task<string> Get(string path)
        {
            // HttpRequestException is retried with a 200 ms delay while i is below 50, so there
            // are at most 51 attempts. Any other exception, or the 51st failure, propagates.
            for (var i = 0; ; i++)
                try { return await new HttpClient().GetStringAsync(Gateway + path); }
                catch (HttpRequestException) when (i < 50) { await Task.Delay(200); }
        }

        [Fact]
        public async Task PublishesOwnDocumentWithOAuthScopes()
        {
            var document = await Get("/swagger/v1/swagger.json");
            Assert.Contains("\"title\": \"Internal ApiGateway\"", document);
            Assert.Contains("\"tokenUrl\": \"http://auth/connect/token\"", document);
            Assert.Contains("\"inventory\": \"inventory API\"", document);
        }

        [Fact]
        public async Task SwaggerUiListsOnlyDownstreamDocuments()
        {
            Assert.Contains("\"urls\":[{\"url\":\"/orders/v1.json\",\"name\":\"Orders\"}]", await Get("/swagger/index.js"));
        }

        [Fact]
        public async Task ForwardsToDownstreamService()
        {
            // The downstream echo shows the gateway must strip the /orders prefix before
            // forwarding.
            Assert.Equal("downstream /swagger/v1/swagger.json", await Get("/orders/swagger/v1/swagger.json"));
        }

        [Fact]
        public async Task DuplicateScopeFailsStartup()
        {
            // Two scope entries with the same name must make startup return 1. A fresh port keeps
            // this run from clashing with the shared gateway.
            Assert.Equal(1, await Program.Main(new[] { "--urls", Url(), "--AuthServer:Scopes:0=orders", "--AuthServer:Scopes:1=orders" }));
        }
    }
}
