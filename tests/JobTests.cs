/*
 * Runs the plug-in against a local object-storage server process, which xUnit starts once for the
 * test class. MinioServer picks a free port, launches the server script and waits until it accepts
 * connections. Each test instance calls Start, which writes MinIOSettings into a new temporary
 * App_Data, builds a container like the example host's and sets a fake HTTP context that supplies
 * the current customer and the store location. The facts then reach the plug-in only through its
 * public calls: install, update and uninstall, the controller, the picture service, the menu event
 * and hub messages.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Fendalia.Nop.Utils.SynchronizationHandlerRegistry;
using Fendalia.Plugin.Misc.MinIO.Infrastructure.Events;
using Fendalia.Plugin.Misc.MinIO.Infrastructure.PluginStartup;
using Fendalia.Plugin.Misc.MinIO.Infrastructure.Settings;
using Fendalia.Plugin.Misc.MinIO.InterPluginHandlers.Models;
using Fendalia.Plugin.Misc.MinIO.Presentation.Controllers.Admin;
using Fendalia.Plugin.Misc.MinIO.Presentation.Models;
using Fendalia.Plugin.Misc.MinIO.Services.Helpers;
using Fendalia.Plugin.Misc.MinIO.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Infrastructure.Extensions;
using Nop.Web.Framework.Menu;
using Xunit;

namespace Fendalia.Plugin.Misc.MinIO.Tests
{
    public sealed class MinioServer : IDisposable
    {
        private readonly Process _process;

        public MinioServer()
        {
            // Binding to port 0 lets the operating system choose a free port. The listener is
            // stopped at once, so the server can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}";
            // exec replaces the shell with the server, so the process that Dispose kills is the
            // server itself. stderr is discarded, and the script path is resolved from the test
            // binaries' folder.
            var start = new ProcessStartInfo("sh", ["-c", $"exec ../../../../stubs/minio-server {port} 2>/dev/null"]) { WorkingDirectory = AppContext.BaseDirectory };
            _process = Process.Start(start);
            // The loop polls up to 150 times, 200 ms apart, which is about 30 seconds. The sleep
            // runs only after a failed connect, because break skips the increment. If the server
            // never listens, the loop ends without an error, and the tests then fail on their
            // first storage call.
            for (var tries = 0; tries < 150; tries++, Thread.Sleep(200))
                try
                {
                    new TcpClient("127.0.0.1", port).Dispose();
                    break;
                }
                catch (SocketException)
                {
                }
        }

        public string Url { get; }

        /// <summary>
        /// Kill(true) ends the whole process tree.
        /// </summary>
        public void Dispose() => _process.Kill(true);
    }

    /// <summary>
    /// All facts share one MinioServer, so bucket contents persist across tests. xUnit builds a new
    /// JobTests for each fact, so every fact gets its own _host and App_Data.
    /// </summary>
    public class JobTests(MinioServer server) : IClassFixture<MinioServer>
    {
        /// <summary>
        /// A key with no resource reads as itself in the localization service, which the uninstall
        /// test relies on.
        /// </summary>
        private const string Title = "Plugins.Misc.MinIO.Menu.Title";
        private readonly MinioServer _server = server;
        private readonly IServiceProvider _host = Start(server, true);

        // Puts the services together as the host does, in a new App_Data.
        private static IServiceProvider Start(MinioServer server, bool enabled, string customer = "admin")
        {
            var root = Directory.CreateTempSubdirectory().FullName;
            // The settings file exists before ConfigureServices runs, and the disabled test
            // expects the host's own PictureService back. Bucket and prefix are left to
            // MinIOSettings' own values; the tests look for objects in "nop-media" under
            // "pictures".
            new SettingService(new NopFileProvider(root)).SaveSettingAsync(new MinIOSettings { Enabled = enabled, Url = server.Url, Username = "u", Password = "p" }).Wait();
            var services = new ServiceCollection().AddNopHostServices(root);
            // The startup gets an empty configuration, so only the settings file configures it.
            new MinIOStartup().ConfigureServices(services, new ConfigurationBuilder().Build());
            // These are added by hand, as in the example host.
            var host = services.AddScoped<MinIOPlugin>().AddScoped<MinIOController>()
                .AddScoped<IConsumer<AdminMenuCreatedEvent>, MenuItemEventConsumer>().BuildServiceProvider();
            var context = new DefaultHttpContext();
            (context.Request.Scheme, context.Request.Host, context.Request.Headers["X-Customer"]) = ("http", new HostString("shop.test"), customer);
            host.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
            return host;
        }

        /// <summary>
        /// Services come from the root provider, so a scoped service such as MinIOPlugin is one
        /// shared instance for the whole test instance.
        /// </summary>
        private T Get<T>() => _host.GetRequiredService<T>();

        private Task<MinIOSettings> LoadSettingsAsync() => Get<ISettingService>().LoadSettingAsync<MinIOSettings>();

        private Task<string> TitleAsync() => Get<ILocalizationService>().GetResourceAsync(Title);

        // Sends a message through the registry as another plugin does, for store 3.
        private async Task<T> SendAsync<T>(string message, object request, IServiceProvider host = null) => JsonSerializer.Deserialize<T>(
            await HubSynchronizationRegistry.QueryAsync(host ?? _host, "Fendalia.FileStorage." + message, 3, request as string ?? JsonSerializer.Serialize(request)));

        /// <summary>
        /// Saves the one-byte file "a.pdf" and returns a request that carries only the new key, for
        /// the Load, Update and Delete facts to build on.
        /// </summary>
        private async Task<FileStorageRequest> SaveAsync() => new()
        {
            ObjectKey = (await SendAsync<FileStorageResponse>("Save", new FileStorageRequest { FileName = "a", FileExtension = ".pdf", BinaryData = [7] })).ObjectKey
        };

        [Fact]
        public async Task InstallSavesDisabledDefaultsAndLocaleStrings()
        {
            await Get<MinIOPlugin>().InstallAsync();
            var settings = await LoadSettingsAsync();
            // The defaults are expected to be off, bucket "nop-media" and prefix "pictures", and
            // the title to come from the embedded locale resources.
            Assert.Equal((false, "nop-media", "pictures"), (settings.Enabled, settings.BucketName, settings.Prefix));
            Assert.Equal("MinIO storage", await TitleAsync());
        }

        [Fact]
        public async Task UpdateAddsLocaleStrings()
        {
            await Get<MinIOPlugin>().UpdateAsync("1.0", "1.1");
            Assert.Equal("MinIO storage", await TitleAsync());
        }

        [Fact]
        public async Task UninstallDeletesSettingsAndLocaleStrings()
        {
            await Get<MinIOPlugin>().InstallAsync();
            await Get<MinIOPlugin>().UninstallAsync();
            // A null Url means the settings file is gone, because loading then falls back to a new
            // MinIOSettings. A title equal to its key means the resource was removed.
            Assert.Null((await LoadSettingsAsync()).Url);
            Assert.Equal(Title, await TitleAsync());
        }

        [Fact]
        public async Task MenuItemAndConfigurationUrlLeadToTheConfigurePage()
        {
            await Get<MinIOPlugin>().InstallAsync();
            var root = new AdminMenuItem();
            await Get<IConsumer<AdminMenuCreatedEvent>>().HandleEventAsync(new AdminMenuCreatedEvent(root));

            var item = Assert.Single(root.ChildNodes);
            // The base menu consumer builds the URL from controller "MinIO" and action
            // "Configure".
            Assert.Equal(("MinIO storage", "/Admin/MinIO/Configure", "fa-solid fa-cloud"), (item.Title, item.Url, item.IconClass));
            Assert.Equal("http://shop.test/Admin/MinIO/Configure", Get<MinIOPlugin>().GetConfigurationPageUrl());
        }

        [Fact]
        public async Task ConfigureShowsTheSavedSettingsToAdminsOnly()
        {
            var view = Assert.IsType<ViewResult>(await Get<MinIOController>().Configure());
            // Equivalent compares member by member, so the view model need only carry the same
            // values as the saved settings.
            Assert.Equivalent(await LoadSettingsAsync(), view.Model);
            Assert.Equal("~/Plugins/Fendalia.Plugin.Misc.MinIO/Presentation/Views/Configure.cshtml", view.ViewName);

            // This container's customer is "guest", whom the customer service does not treat as
            // admin, so the controller is expected to answer 403.
            var refused = await Start(_server, true, "guest").GetRequiredService<MinIOController>().Configure();
            Assert.Equal(403, Assert.IsType<StatusCodeResult>(refused).StatusCode);
        }

        [Fact]
        public async Task ConfigurePostSavesTheFieldsAndNotifies()
        {
            var posted = new ConfigurationModel { Url = "https://s3.test", Username = "a", Password = "b", BucketName = "c", Prefix = "d" };
            // Enabled is left false in the posted model, so saving turns storage off in this
            // App_Data.
            var view = Assert.IsType<ViewResult>(await Get<MinIOController>().Configure(posted));

            Assert.Equivalent(posted, await LoadSettingsAsync());
            Assert.Equivalent(posted, view.Model);
            // The key comes back untranslated, because no resource exists for it, and the
            // notification service stores it in HttpContext.Items.
            Assert.Equal("Admin.Plugins.Saved", Get<IHttpContextAccessor>().HttpContext.Items["Notification"]);
        }

        [Fact]
        public async Task DisabledPluginKeepsTheHostsPicturesAndStoresNoFiles()
        {
            var disabled = Start(_server, false);
            Assert.IsType<PictureService>(disabled.GetRequiredService<IPictureService>());
            // A request without a key or extension still fails on the disabled check, which comes
            // first.
            var response = await SendAsync<FileStorageResponse>("Save", new FileStorageRequest { BinaryData = [1] }, disabled);
            Assert.Equal((false, false, "MinIO storage is disabled."), (response.Success, response.Enabled, response.ErrorMessage));
        }

        [Fact]
        public async Task PicturesAreKeptInTheBucket()
        {
            var picture = await Get<IPictureService>().InsertPictureAsync([1, 2], "image/png");
            // The id is padded to seven digits, followed by "_0" and the last part of the MIME
            // type: id 1 gives "pictures/0000001_0.png".
            var objectName = $"pictures/{picture.Id:0000000}_0.png";
            Assert.Equal([1, 2], await Get<IMinioObjectStorage>().GetAsync("nop-media", objectName));
            Assert.Equal([1, 2], await Get<IPictureService>().LoadPictureBinaryAsync(picture));

            await Get<IPictureService>().DeletePictureAsync(picture);
            // The picture object is still in memory, but its bucket object is gone, so the
            // override returns an empty array.
            Assert.Empty(await Get<IPictureService>().LoadPictureBinaryAsync(picture));
        }

        [Fact]
        public async Task IsEnabledAnswersTheSetting()
        {
            // IsEnabled needs no request body.
            var response = await SendAsync<FileStorageResponse>("IsEnabled", "");
            Assert.Equal((true, true, "Minio"), (response.Success, response.Enabled, response.Provider));
        }

        [Fact]
        public async Task SaveStoresTheFileBelowThePrefixAndStore()
        {
            var key = (await SaveAsync()).ObjectKey;
            // The guid's "N" format gives 32 lowercase hex digits with no dashes.
            Assert.Matches("^pictures/3/[0-9a-f]{32}/a.pdf$", key);
            Assert.Equal([7], await Get<IMinioObjectStorage>().GetAsync("nop-media", key));
        }

        [Fact]
        public async Task LoadAnswersTheSavedBytes()
        {
            var response = await SendAsync<FileStorageLoadResponse>("Load", await SaveAsync());
            Assert.Equal([7], response.BinaryData);
        }

        [Fact]
        public async Task UpdateReplacesTheBytes()
        {
            var request = await SaveAsync();
            request.BinaryData = [9];
            // Update keeps the key, so the same name now holds the new byte.
            Assert.True((await SendAsync<FileStorageResponse>("Update", request)).Success);
            Assert.Equal([9], await Get<IMinioObjectStorage>().GetAsync("nop-media", request.ObjectKey));
        }

        [Fact]
        public async Task DeleteRemovesTheFile()
        {
            var request = await SaveAsync();
            Assert.True((await SendAsync<FileStorageResponse>("Delete", request)).Success);
            Assert.False(await Get<IMinioObjectStorage>().ExistsAsync("nop-media", request.ObjectKey));
        }

        [Fact]
        public async Task MissingKeysIncompleteRequestsAndNullPayloadsFail()
        {
            // This key was never saved: Load fails through the client's error, and Delete fails on
            // the existence check.
            var missing = new FileStorageRequest { ObjectKey = "pictures/3/none", BinaryData = [1] };
            Assert.False((await SendAsync<FileStorageLoadResponse>("Load", missing)).Success);
            Assert.False((await SendAsync<FileStorageResponse>("Delete", missing)).Success);
            Assert.Equal("BinaryData is required.", (await SendAsync<FileStorageResponse>("Save", new FileStorageRequest())).ErrorMessage);
            Assert.Equal("ObjectKey is required.", (await SendAsync<FileStorageLoadResponse>("Load", new FileStorageRequest())).ErrorMessage);
            // The JSON literal null becomes a null request, which the handler is expected to
            // refuse with this message.
            Assert.Equal("Invalid request payload.", (await SendAsync<FileStorageLoadResponse>("Load", "null")).ErrorMessage);
        }

        [Fact]
        public void EndpointHelperTakesSslFromHttps()
        {
            // Uri.Authority leaves out the default port, so https on 443 gives only the host.
            Assert.Equal(("s3.example.org", true), MinioEndpointHelper.Parse("https://s3.example.org"));
        }
    }
}
