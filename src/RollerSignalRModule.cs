/*
 * Wires the roller SignalR layer into an ABP application. It registers this assembly's MVC parts,
 * makes RollerResource inherit texts from AbpUiResource, and after startup maps RollerHub to an
 * endpoint. The module depends on the contracts, MVC and SignalR modules so they are set up first.
 */
using System;
using Zalvotia.Ics.Roller.Localization;
using Localization.Resources.AbpUi;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.AspNetCore.SignalR;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Roller;

[DependsOn(
    typeof(RollerApplicationContractsModule),
    typeof(AbpAspNetCoreMvcModule))]
[DependsOn(typeof(AbpAspNetCoreSignalRModule))]
public class RollerSignalRModule : AbpModule
{
    public override void PreConfigureServices(ServiceConfigurationContext context)
    {
        PreConfigure<IMvcBuilder>(mvcBuilder =>
        {
            // Adds the assembly as an application part so MVC discovers its controllers, skipping
            // it if it is already added.
            mvcBuilder.AddApplicationPartIfNotExists(typeof(RollerSignalRModule).Assembly);
        });
    }

    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpLocalizationOptions>(options =>
        {
            options.Resources
                .Get<RollerResource>()
                .AddBaseTypes(
                    typeof(AbpUiResource)
                );
        });
    }

    public override void OnPostApplicationInitialization(ApplicationInitializationContext context)
    {
        var app = context.GetApplicationBuilder();
        var env = context.GetEnvironment();

        app.UseConfiguredEndpoints(endpoints =>
        {
            endpoints.MapHub<RollerHub>("/ics-hubs/roller", options =>
            {
                // A long-polling request is held for up to 30 seconds waiting for messages before
                // returning.
                options.LongPolling.PollTimeout = TimeSpan.FromSeconds(30);
            });
        });
    }
}
