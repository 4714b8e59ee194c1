/*
 * Starts the admin web app. It serves interactive server Razor components rooted at App, with the
 * admin services, static files and antiforgery.
 */
using Admin.Components;
using Admin.Service;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();
builder.Services.AddAdminServices(builder.Configuration);

var app = builder.Build();

app.UseStaticFiles();
app.UseAntiforgery();

app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode();

app.Run();
