/*
 * Registers the plugin's services: settings and a MinIO client as singletons, an object storage
 * wrapper, and a picture service picked by the Enabled flag. It then binds five file-storage query
 * names in the hub registry to the matching hub handler methods, each handler resolved from the
 * provider the registry passes in. Settings are read once at registration, so the picture service
 * choice stays fixed for the life of the container.
 */
using Fendalia.Nop.Utils.SynchronizationHandlerRegistry;
using Fendalia.Plugin.Misc.MinIO.Infrastructure.Settings;
using Fendalia.Plugin.Misc.MinIO.InterPluginHandlers.Implementations;
using Fendalia.Plugin.Misc.MinIO.Services.Implementations;
using Fendalia.Plugin.Misc.MinIO.Services.Interfaces;
using Fendalia.Plugin.Misc.MinIO.Services.Helpers;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Minio;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Media;

namespace Fendalia.Plugin.Misc.MinIO.Infrastructure.PluginStartup
{
    public class MinIOStartup : INopStartup
    {
        /// <summary>
        /// A high Order makes this run after lower-ordered startups, so the IPictureService
        /// registration below comes later and is the one a single resolve returns.
        /// </summary>
        public int Order => 9999;

        public void Configure(IApplicationBuilder application)
        {
        }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddSingleton<MinIOSettings>(sp =>
            {
                var settingService = sp.GetRequiredService<ISettingService>();
                // Loaded synchronously on first resolve; the singleton keeps that result for the
                // container's lifetime.
                var settings = settingService.LoadSettingAsync<MinIOSettings>().GetAwaiter().GetResult();
                if (settings == null)
                {
                    settings = new MinIOSettings();
                    // A null result falls back to a disabled instance so consumers need not check
                    // for null.
                    settings.Enabled = false;
                }
                return settings;
            });

            services.AddSingleton<IMinioClient>(sp =>
            {
                var settings = sp.GetRequiredService<MinIOSettings>();
                if (!settings.Enabled)
                {
                    // When disabled, a client is still built from fixed local values so
                    // IMinioClient resolves without stored connection data.
                    return new MinioClient()
                        .WithEndpoint("localhost")
                        .WithCredentials("x", "x")
                        .Build();
                }

                // The stored URL is split into the host endpoint and the SSL flag the builder
                // needs.
                var (endpoint, useSsl) = MinioEndpointHelper.Parse(settings.Url);
                return new MinioClient()
                    .WithEndpoint(endpoint)
                    .WithCredentials(settings.Username, settings.Password)
                    .WithSSL(useSsl)
                    .Build();
            });

            services.AddSingleton<IMinioObjectStorage, MinioObjectStorage>();
            // A temporary provider is built only to read Enabled before the picture service is
            // registered; the using declaration disposes it when the method ends.
            using var sp = services.BuildServiceProvider();
            var pluginSettings = sp.GetRequiredService<MinIOSettings>();
            if (pluginSettings.Enabled)
            {
                services.AddScoped<IPictureService, MinIOPictureService>();
            }
            else
            {
                services.AddScoped<IPictureService, PictureService>();
            }
            // SERVICES
            services.AddScoped<MinioPublicHubHandler>();
            services.AddScoped<IMinioFileService, MinioFileService>();

            // The entityId supplied by the registry becomes the storeId argument, and data is the
            // JSON payload string.
            HubSynchronizationRegistry.RegisterQuery("Fendalia.FileStorage.IsEnabled", async (entityId, data, sp) =>
            {
                var handler = sp.GetRequiredService<MinioPublicHubHandler>();
                return await handler.HandleIsEnabledAsync(data, sp);
            });

            HubSynchronizationRegistry.RegisterQuery("Fendalia.FileStorage.Save", async (entityId, data, sp) =>
            {
                var handler = sp.GetRequiredService<MinioPublicHubHandler>();
                return await handler.HandleSaveAsync(entityId, data, sp);
            });

            HubSynchronizationRegistry.RegisterQuery("Fendalia.FileStorage.Load", async (entityId, data, sp) =>
            {
                var handler = sp.GetRequiredService<MinioPublicHubHandler>();
                return await handler.HandleLoadAsync(entityId, data, sp);
            });

            HubSynchronizationRegistry.RegisterQuery("Fendalia.FileStorage.Delete", async (entityId, data, sp) =>
            {
                var handler = sp.GetRequiredService<MinioPublicHubHandler>();
                return await handler.HandleDeleteAsync(entityId, data, sp);
            });

            HubSynchronizationRegistry.RegisterQuery("Fendalia.FileStorage.Update", async (entityId, data, sp) =>
            {
                var handler = sp.GetRequiredService<MinioPublicHubHandler>();
                return await handler.HandleUpdateAsync(entityId, data, sp);
            });
        }
    }
}
