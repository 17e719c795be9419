/*
 * Supplies the values a shared menu consumer base needs to add an admin menu entry for this
 * plugin: the plugin system name, a localized title, the target controller and action, and an icon
 * class.
 */
using Fendalia.Nop.MenuTemplate.Templates;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Misc.MinIO.Infrastructure.Events
{
    public class MenuItemEventConsumer(ILocalizationService localizationService) : BaseFendaliaMenuConsumer()
    {
        private readonly ILocalizationService _localizationService = localizationService;
        protected override string PluginSystemName => MinIODefaults.PluginSystemName;
        /// <summary>
        /// Blocks on the async resource lookup because the overridden property is synchronous.
        /// </summary>
        protected override string PluginTitle => _localizationService.GetResourceAsync("Plugins.Misc.MinIO.Menu.Title").Result;
        protected override string ConfigureController => MinIODefaults.MinIOAdminMenuItemSystemName;
        protected override string ConfigureAction => "Configure";
        protected override string IconClassName => "fa-solid fa-cloud";
    }
}
