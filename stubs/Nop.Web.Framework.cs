// Stands in for nopCommerce's Nop.Web.Framework, with the host's service registrations.
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Messages;

namespace Nop.Web.Framework
{
    public static class AreaNames { public const string ADMIN = "Admin"; }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BasePluginController : Controller
    {
        /// <summary>
        /// Answers with a bare 403, where nopCommerce's version redirects to the admin
        /// access-denied page.
        /// </summary>
        protected IActionResult AccessDeniedView() => StatusCode(403);
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    public class AuthorizeAdminAttribute : Attribute
    {
        /// <summary>
        /// Ignores its argument and is no filter, so it authorizes nothing; nopCommerce's attribute
        /// turns away users who are not admins.
        /// </summary>
        public AuthorizeAdminAttribute(bool ignore) { }
    }
}

namespace Nop.Web.Framework.Menu
{
    public class AdminMenuItem
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string IconClass { get; set; }
        public List<AdminMenuItem> ChildNodes { get; } = [];
    }
}

namespace Nop.Web.Framework.Events
{
    public class AdminMenuCreatedEvent(Menu.AdminMenuItem rootMenuItem)
    {
        public Menu.AdminMenuItem RootMenuItem { get; } = rootMenuItem;
    }
}

namespace Nop.Web.Framework.Infrastructure.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddNopHostServices(this IServiceCollection services, string rootPath) => services
            .AddHttpContextAccessor()
            .AddSingleton<INopFileProvider>(new NopFileProvider(rootPath))
            .AddSingleton<ISettingService, SettingService>()
            .AddSingleton<ILocalizationService, LocalizationService>()
            .AddSingleton<ILanguageService, LanguageService>()
            .AddSingleton<ICustomerService, CustomerService>()
            .AddSingleton<IStoreContext, StoreContext>()
            .AddSingleton<IWorkContext, WorkContext>()
            .AddSingleton<IWebHelper, WorkContext>()
            .AddSingleton<INotificationService, NotificationService>();
    }
}
