/*
 * Module that registers RollerResource as a localization resource, keyed by its type in the
 * localization options.
 */
using Zalvotia.Ics.Roller.Localization;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Roller;

public class RollerApplicationContractsModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpLocalizationOptions>(options =>
        {
            options.Resources.Add<RollerResource>();
        });
    }
}
