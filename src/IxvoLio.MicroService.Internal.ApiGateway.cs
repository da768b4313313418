/*
 * Hosts an ABP-based internal API gateway. Main sets up Serilog, builds a WebApplication with
 * Autofac and app-settings secrets, loads InternalApiGatewayModule, then initializes and runs it,
 * returning 0 on a normal exit and 1 on any exception. While services are configured, the module
 * turns each configured auth scope into a Swagger scope entry and binds the "ApiGateway" section
 * to InternalApiGatewayOptions. At initialization it reads those options back to register one
 * Swagger UI endpoint per downstream OpenAPI document.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Serilog;
using Volo.Abp;
using Volo.Abp.Autofac;
using Volo.Abp.AspNetCore.Serilog;
using Volo.Abp.Modularity;
using Swashbuckle.AspNetCore.SwaggerUI;
using IxvoLio.Shared.Hosting;
using IxvoLio.Shared.Hosting.AspNetCore;
using IxvoLio.Shared.Hosting.Gateways;
using IxvoLio.MicroService.Internal.ApiGateway;
using IxvoLio.MicroService.Internal.ApiGateway.Models;
namespace IxvoLio.MicroService
{
    [DependsOn(typeof(IxvoLioSharedHostingGatewaysModule))]
    public class InternalApiGatewayModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var configuration = context.Services.GetConfiguration();
            var openApiInfos = new Dictionary<string, string>();

            // Scopes are added only when "AuthServer:Scopes" exists; otherwise an empty dictionary
            // is passed on. For example, scopes ["a","b"] give {"a": "a API", "b": "b API"}.
            var scopeSection = configuration.GetSection("AuthServer:Scopes");
            if (scopeSection.Exists())
            {
                var scopes = scopeSection.Get<List<string>>();
                foreach (var scope in scopes)
                {
                    // Dictionary.Add throws on a repeated key, so listing the same scope twice
                    // makes startup fail.
                    openApiInfos.Add(scope, scope + " API");
                }
            }

            SwaggerWithAuthConfigurationHelper.Configure(
                context: context,
                authority: configuration["AuthServer:Authority"],
                scopes: openApiInfos,
                apiTitle: "Internal ApiGateway",
                apiVersion: "v1",
                routePrefix: "v1"
            );

            // Binding here is what lets OnApplicationInitialization resolve the populated options
            // later.
            Configure<InternalApiGatewayOptions>(configuration.GetSection("ApiGateway"));
        }

        public override void OnApplicationInitialization(ApplicationInitializationContext context)
        {
            var app = context.GetApplicationBuilder();

            app.UseSwaggerUI(c =>
            {
                // The options are resolved inside the Swagger UI setup callback, after the
                // container is built; an empty DownstreamOpenApis list registers no endpoints.
                var apiGatewayOptions = app.ApplicationServices
                    .GetRequiredService<IOptions<InternalApiGatewayOptions>>()
                    .Value;

                foreach (var downstreamApiInfo in apiGatewayOptions.DownstreamOpenApis)
                    c.SwaggerEndpoint(downstreamApiInfo.EndPoint, downstreamApiInfo.Name);
            });
        }
    }
}
namespace IxvoLio.MicroService
{
    public class Program
    {
        public static async Task<int> Main(string[] args)
        {
            const string applicationName = "InternalApiGateway";
            const string localization = "IxvoLio";
            SerilogConfigurationHelper.Configure(localization, applicationName);
            try
            {
                Log.Information($"Starting {applicationName} host ({SerilogConfigurationHelper.GetEnvironment()})...");
                var builder = WebApplication.CreateBuilder(args);

                builder.Host
                    .AddAppSettingsSecretsJson()
                    .UseSerilog()
                    .UseAutofac();

                // The module has to be added before Build, and InitializeApplicationAsync has to
                // run after Build but before RunAsync.
                await builder.AddApplicationAsync<InternalApiGatewayModule>();
                var app = builder.Build();
                await app.InitializeApplicationAsync();

                await app.RunAsync();
                return 0;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, $"{applicationName} host terminated unexpectedly!");
                return 1;
            }
            finally
            {
                // Runs on both the success and failure paths, so buffered log events are written
                // before the process exits.
                Log.CloseAndFlush();
            }
        }
    }
}
namespace IxvoLio.MicroService.Internal.ApiGateway
{
    public class InternalApiGatewayOptions
    {
        public bool AggregationIgnoreError { get; set; } = true;
        /// <summary>
        /// Each entry supplies a Swagger UI endpoint URL and its display name; the list starts
        /// empty, so a missing config section yields no endpoints.
        /// </summary>
        public List<DownstreamOpenApi> DownstreamOpenApis { get; set; } = new List<DownstreamOpenApi>();
    }
}
namespace IxvoLio.MicroService.Internal.ApiGateway.Models
{
    public class DownstreamOpenApi
    {
        public string Name { get; set; }
        public string EndPoint { get; set; }
    }
}
