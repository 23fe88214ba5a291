// Stand-in for Volo.Abp.AspNetCore.Mvc (the registry serves only Volo.Abp.Core): adds the controllers of the modules.
using System;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.Modularity;

namespace Volo.Abp.AspNetCore.Mvc
{
    /// <summary>
    /// ABP's AbpController also offers members such as CurrentUser, ObjectMapper and the localizer
    /// L, while this stub has only the LocalizationResource property.
    /// </summary>
    public abstract class AbpController : Controller
    {
        protected Type LocalizationResource { get; set; }
    }

    [DependsOn(typeof(AbpEventBusModule))]
    public class AbpAspNetCoreMvcModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddObjectAccessor<IApplicationBuilder>();
            context.Services.ExecutePreConfiguredActions(context.Services.AddControllers());
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpMvcBuilderExtensions
    {
        public static void AddApplicationPartIfNotExists(this IMvcBuilder mvcBuilder, Assembly assembly)
        {
            if (!mvcBuilder.PartManager.ApplicationParts.OfType<AssemblyPart>().Any(part => part.Assembly == assembly))
            {
                mvcBuilder.AddApplicationPart(assembly);
            }
        }
    }
}
