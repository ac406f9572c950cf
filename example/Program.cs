/*
 * Hosts the example app by registering Razor components with interactive server rendering and
 * mapping the App root component.
 */
using Cyrodor.Components.MultiSelectComponent.Example;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
