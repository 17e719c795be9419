// Does the nopCommerce host's part: starts the plug-in and gives a person the host's calls.
using Fendalia.Nop.Utils.SynchronizationHandlerRegistry;
using Fendalia.Plugin.Misc.MinIO.Infrastructure.Events;
using Fendalia.Plugin.Misc.MinIO.Infrastructure.PluginStartup;
using Nop.Services.Events;
using Nop.Services.Media;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Infrastructure.Extensions;
using Nop.Web.Framework.Menu;

// The content root is the build output folder, and AddNopHostServices roots the file provider
// there, so App_Data lands beside the binaries, not in the launch directory.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Services.AddNopHostServices(builder.Environment.ContentRootPath).AddControllersWithViews().AddRazorRuntimeCompilation();
// The plug-in and its menu consumer are registered by hand; the /Admin route below finds only
// consumers registered here.
builder.Services.AddScoped<IConsumer<AdminMenuCreatedEvent>, MenuItemEventConsumer>().AddScoped<MinIOPlugin>();
var startup = new MinIOStartup();
// This must run before Build, because no services can be added after that; Configure then needs
// the built app.
startup.ConfigureServices(builder.Services, builder.Configuration);
var app = builder.Build();
startup.Configure(app);
// {area:exists} matches only known area names, so /Admin/MinIO/Configure reaches a controller only
// if such an area is registered.
app.MapControllerRoute("areas", "{area:exists}/{controller}/{action}");

// The regex admits only these three names, so any other action gets a 404. Only the chosen call
// starts, and Update always gets "1.0" to "1.0".
app.MapPost("/Admin/Plugin/{action:regex(^(Install|Update|Uninstall)$)}", async (string action, MinIOPlugin plugin) =>
{
    await (action == "Install" ? plugin.InstallAsync() : action == "Update" ? plugin.UpdateAsync("1.0", "1.0") : plugin.UninstallAsync());
    return Results.Redirect(plugin.GetConfigurationPageUrl());
});

app.MapGet("/Admin", async (HttpContext context) =>
{
    // A fresh root is made for each request. Each consumer gets its own event wrapping that root,
    // so their items collect in root.ChildNodes, and only those first-level items become links.
    var root = new AdminMenuItem();
    foreach (var consumer in context.RequestServices.GetServices<IConsumer<AdminMenuCreatedEvent>>())
        await consumer.HandleEventAsync(new AdminMenuCreatedEvent(root));
    return Results.Content(string.Concat(root.ChildNodes.Select(item => $"<a href=\"{item.Url}\">{item.Title}</a><br>")), "text/html");
});

app.MapPost("/pictures", async (HttpRequest request, IPictureService pictures) =>
{
    // The whole body is buffered, and the Content-Type header becomes the MIME type; the response
    // is the new id.
    using var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    return (await pictures.InsertPictureAsync(body.ToArray(), request.ContentType)).Id;
});
// An unknown id gives null, which the property pattern turns into a 404.
app.MapGet("/pictures/{id}", async (int id, IPictureService pictures) => await pictures.GetPictureByIdAsync(id) is { } picture
    ? Results.File(await pictures.LoadPictureBinaryAsync(picture), picture.MimeType)
    : Results.NotFound());
app.MapDelete("/pictures/{id}", async (int id, IPictureService pictures) => await pictures.DeletePictureAsync(await pictures.GetPictureByIdAsync(id)));

app.MapPost("/hub/{message}/{entityId}", async (string message, int entityId, HttpRequest request) => Results.Content(
    await HubSynchronizationRegistry.QueryAsync(app.Services, message, entityId, await new StreamReader(request.Body).ReadToEndAsync()), "application/json"));

app.Run();
