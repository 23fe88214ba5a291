/*
 * Builds and runs the web host, with token sign-in as the default authentication scheme and the
 * roller SignalR module's services.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Stubs;
using Zalvotia.Ics.Roller;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddAuthentication(TokenSignInHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, TokenSignInHandler>(TokenSignInHandler.SchemeName, null);
builder.Services.AddApplication<RollerSignalRModule>();

var app = builder.Build();
app.UseRouting();
app.UseAuthentication();
// Stores the built app in the accessor the modules read, then initializes the modules.
app.InitializeApplication();
app.Run();
