/*
 * Sets up shared hosting: a process-wide Serilog logger, the hosting environment name, a Swagger
 * document secured by an OAuth2 authorization-code flow, and an ABP module that turns a host into
 * a YARP reverse proxy. The module's initialization reads the application builder through
 * GetApplicationBuilder, so that builder must have been stored before initialization runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi;
using Serilog;
using Swashbuckle.AspNetCore.SwaggerUI;
using Volo.Abp;
using Volo.Abp.AspNetCore.Serilog;
using Volo.Abp.Modularity;
namespace IxvoLio.Shared.Hosting
{
    public static class SerilogConfigurationHelper
    {
        public static void Configure(string localization, string applicationName)
        {
            // Assigning the static Log.Logger makes every later call to Serilog's static Log API
            // in the process write through this logger. Every event is tagged with both
            // properties.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("Application", applicationName)
                .Enrich.WithProperty("Localization", localization)
                .WriteTo.Console()
                .WriteTo.File("Logs/logs.txt")
                .CreateLogger();
        }

        public static string GetEnvironment()
        {
            return Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production";
        }
    }
}
namespace IxvoLio.Shared.Hosting.AspNetCore
{
    public static class SwaggerWithAuthConfigurationHelper
    {
        public static void Configure(ServiceConfigurationContext context, string authority, Dictionary<string, string> scopes,
            string apiTitle, string apiVersion, string routePrefix)
        {
            context.Services.AddEndpointsApiExplorer();
            context.Services.AddSwaggerGen(options =>
            {
                // The document name is routePrefix, so Swashbuckle's default route serves it at
                // /swagger/{routePrefix}/swagger.json.
                options.SwaggerDoc(routePrefix, new OpenApiInfo { Title = apiTitle, Version = apiVersion });
                options.AddSecurityDefinition("oauth2", new OpenApiSecurityScheme
                {
                    Type = SecuritySchemeType.OAuth2,
                    Flows = new OpenApiOAuthFlows
                    {
                        AuthorizationCode = new OpenApiOAuthFlow
                        {
                            AuthorizationUrl = new Uri($"{authority}/connect/authorize"),
                            TokenUrl = new Uri($"{authority}/connect/token"),
                            Scopes = scopes
                        }
                    }
                });
            });
            // Replaces the UI's document list with an empty one, so only documents added by
            // Configure callbacks registered after this one are listed.
            context.Services.Configure<SwaggerUIOptions>(options => options.ConfigObject.Urls = new List<UrlDescriptor>());
        }
    }
}
namespace IxvoLio.Shared.Hosting.Gateways
{
    [DependsOn(typeof(AbpAspNetCoreSerilogModule))]
    public class IxvoLioSharedHostingGatewaysModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddReverseProxy().LoadFromConfig(context.Services.GetConfiguration().GetSection("ReverseProxy"));
        }

        public override void OnApplicationInitialization(ApplicationInitializationContext context)
        {
            // The cast below needs a builder that implements IEndpointRouteBuilder, as
            // WebApplication does; any other builder throws InvalidCastException. UseSwagger
            // middleware answers the gateway's own Swagger JSON without reaching the proxy.
            var app = context.GetApplicationBuilder();
            app.UseSwagger();
            ((IEndpointRouteBuilder)app).MapReverseProxy();
        }
    }
}
