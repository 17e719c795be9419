/*
 * Handles the plugin lifecycle: install stores default settings and localization resources, update
 * refreshes the resources, and uninstall removes both. The configuration URL points at the admin
 * Configure action of MinIOController.
 */
using Fendalia.Nop.Utils;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Fendalia.Plugin.Misc.MinIO.Infrastructure.Settings;
using Fendalia.Plugin.Misc.MinIO.Services.Helpers;
using Minio;

namespace Fendalia.Plugin.Misc.MinIO.Infrastructure.PluginStartup
{
    public class MinIOPlugin(
        ISettingService settingService,
        ILocalizationService localizationService,
        ILanguageService languageService,
        IWebHelper webHelper)
        : BasePlugin, IMiscPlugin
    {
        private readonly ISettingService _settingService = settingService;
        private readonly ILocalizationService _localizationService = localizationService;
        private readonly ILanguageService _languageService = languageService;
        private readonly IWebHelper _webHelper = webHelper;

        public override async Task InstallAsync()
        {
            // Persists a new instance, so Enabled starts false and bucket and prefix take their
            // initializer values.
            await _settingService.SaveSettingAsync(new MinIOSettings());
            
            await LocalizationHelper.AddOrUpdateLocalizationAsync<MinIOPlugin>(_localizationService, _languageService);

            await base.InstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            // Re-applies resources on each version change so new or changed strings reach existing
            // installs.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<MinIOPlugin>(_localizationService, _languageService);
            await base.UpdateAsync(currentVersion, targetVersion);
        }
        
        public override async Task UninstallAsync()
        {
            await _settingService.DeleteSettingAsync<MinIOSettings>();
            
            // Removes every resource whose name starts with this prefix, which includes the menu
            // title key read by the menu consumer.
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Misc.MinIO");

            await base.UninstallAsync();
        }
        
        public override string GetConfigurationPageUrl()
        {
            // GetStoreLocation returns the store URL ending in a slash, so the admin path is
            // appended directly.
            return $"{_webHelper.GetStoreLocation()}Admin/MinIO/Configure";
        }
    }
}
