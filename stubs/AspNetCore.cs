// Stand-in for Volo.Abp.AspNetCore (the registry serves only Volo.Abp.Core): runs the modules in a WebApplication.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp
{
    public static class AbpApplicationInitializationContextExtensions
    {
        public static IApplicationBuilder GetApplicationBuilder(this ApplicationInitializationContext context)
        {
            return context.ServiceProvider.GetRequiredService<IObjectAccessor<IApplicationBuilder>>().Value;
        }

        public static IWebHostEnvironment GetEnvironment(this ApplicationInitializationContext context)
        {
            return context.ServiceProvider.GetRequiredService<IWebHostEnvironment>();
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class AbpApplicationBuilderExtensions
    {
        public static void InitializeApplication(this IApplicationBuilder app)
        {
            app.ApplicationServices.GetRequiredService<ObjectAccessor<IApplicationBuilder>>().Value = app;
            app.ApplicationServices.GetRequiredService<IAbpApplicationWithExternalServiceProvider>().Initialize(app.ApplicationServices);
        }

        public static IApplicationBuilder UseConfiguredEndpoints(this IApplicationBuilder app, Action<IEndpointRouteBuilder> additionalConfigurationAction)
        {
            return app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                // Invoked without a null check, so passing null throws here, whereas in ABP this
                // argument is optional and may be null.
                additionalConfigurationAction(endpoints);
            });
        }
    }
}
