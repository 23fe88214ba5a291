// Stand-in for Volo.Abp.AspNetCore.SignalR (the registry serves only Volo.Abp.Core): a hub that knows its signed-in user.
using System;
using System.Security.Claims;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.AspNetCore.SignalR;

public abstract class AbpHub : Hub
{
    protected CurrentUser CurrentUser => new(Context.User);
}

/// <summary>The signed-in user of a connection, read from its claims.</summary>
public class CurrentUser(ClaimsPrincipal principal)
{
    public Guid? Id => Guid.TryParse(principal?.FindFirstValue(ClaimTypes.NameIdentifier), out var id) ? id : null;

    public string UserName => principal?.FindFirstValue(ClaimTypes.Name);
}

public class AbpAspNetCoreSignalRModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddSignalR();
    }
}
