// Stand-ins for Volo.Abp.Autofac, Volo.Abp.AspNetCore and Volo.Abp.AspNetCore.Serilog, which NuGet does not serve here.
using System.Threading.Tasks;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;
namespace Volo.Abp
{
    public static class AbpAspNetCoreExtensions
    {
        public static Task<IAbpApplicationWithExternalServiceProvider> AddApplicationAsync<TModule>(this WebApplicationBuilder builder)
            where TModule : IAbpModule
        {
            builder.Services.AddObjectAccessor<IApplicationBuilder>();
            return builder.Services.AddApplicationAsync<TModule>(options => options.Environment = builder.Environment.EnvironmentName);
        }

        public static Task InitializeApplicationAsync(this IApplicationBuilder app)
        {
            app.ApplicationServices.GetRequiredService<ObjectAccessor<IApplicationBuilder>>().Value = app;
            return app.ApplicationServices.GetRequiredService<IAbpApplicationWithExternalServiceProvider>().InitializeAsync(app.ApplicationServices);
        }

        public static IApplicationBuilder GetApplicationBuilder(this ApplicationInitializationContext context)
        {
            return context.ServiceProvider.GetRequiredService<IObjectAccessor<IApplicationBuilder>>().Value;
        }
    }
}
namespace Volo.Abp.Autofac
{
    public static class AbpAutofacHostBuilderExtensions
    {
        public static IHostBuilder UseAutofac(this IHostBuilder hostBuilder)
        {
            return hostBuilder.UseServiceProviderFactory(new AutofacServiceProviderFactory());
        }
    }
}
namespace Volo.Abp.AspNetCore.Serilog
{
    /// <summary>
    /// This stub has an empty body and pulls in no other modules, unlike the real module, which
    /// depends on ABP's ASP.NET Core module.
    /// </summary>
    public class AbpAspNetCoreSerilogModule : AbpModule
    {
    }
}
