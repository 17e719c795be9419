/*
 * Serves the admin configuration page. The GET action copies stored settings into a model and
 * renders the plugin's view; the POST action copies the submitted model back into settings, saves
 * them, clears the settings cache and re-renders through the GET action. Both actions first
 * require the current customer to be an administrator.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Fendalia.Plugin.Misc.MinIO.Infrastructure;
using Fendalia.Plugin.Misc.MinIO.Infrastructure.Settings;
using Fendalia.Plugin.Misc.MinIO.Presentation.Models;
using Nop.Core.Domain.Customers;
using Nop.Services.Customers;
using Nop.Services.Messages;

namespace Fendalia.Plugin.Misc.MinIO.Presentation.Controllers.Admin
{
    /// <summary>
    /// Passing false means the admin authorization filter is not ignored; the actions add their own
    /// IsAdmin check.
    /// </summary>
    [AuthorizeAdmin(false)]
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
    public class MinIOController(
        ILocalizationService localizationService,
        INotificationService notificationService,
        ISettingService settingService,
        IStoreContext storeContext,
        IWorkContext workContext,
        ICustomerService customerService)
        : BasePluginController
    {
        private readonly ILocalizationService _localizationService = localizationService;
        private readonly INotificationService _notificationService = notificationService;
        private readonly ISettingService _settingService = settingService;
        private readonly IStoreContext _storeContext = storeContext;
        private readonly IWorkContext _workContext = workContext;
        private readonly ICustomerService _customerService = customerService;

        public async Task<IActionResult> Configure()
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            if (!await _customerService.IsAdminAsync(customer))
                return AccessDeniedView();

            // No store id is passed, so settings are loaded for the all-stores scope.
            var settings = await _settingService.LoadSettingAsync<MinIOSettings>();

            var model = new ConfigurationModel
            {
                Enabled = settings.Enabled,
                Url = settings.Url,
                Username = settings.Username,
                Password = settings.Password,
                BucketName = settings.BucketName,
                Prefix = settings.Prefix,
            };

            // The view path is built from PluginPath, so it follows the assembly name: ~/Plugins/,
            // that name, then /Presentation/Views/Configure.cshtml.
            return View("~" + MinIODefaults.PluginPath + "/Presentation/Views/Configure.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            if (!await _customerService.IsAdminAsync(customer))
                return AccessDeniedView();

            // Settings are reloaded and every field overwritten from the model, so empty form
            // fields replace stored values.
            var settings = await _settingService.LoadSettingAsync<MinIOSettings>();

            settings.Enabled = model.Enabled;
            settings.Url = model.Url;
            settings.Username = model.Username;
            settings.Password = model.Password;
            settings.BucketName = model.BucketName;
            settings.Prefix = model.Prefix;

            await _settingService.SaveSettingAsync(settings);
            // Clears cached settings so later loads read the saved values; the singleton settings
            // and client from startup were built earlier and keep theirs.
            await _settingService.ClearCacheAsync();

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

            // Calling the GET action re-renders the page with the saved values and repeats the
            // admin check.
            return await Configure();
        }
    }
}
