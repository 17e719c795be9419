// Stands in for the maker's libraries Fendalia.Nop.Utils and Fendalia.Nop.MenuTemplate.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace Fendalia.Nop.Utils
{
    public static class LocalizationHelper
    {
        public static async Task AddOrUpdateLocalizationAsync<TPlugin>(ILocalizationService localizationService, ILanguageService languageService)
        {
            var assembly = typeof(TPlugin).Assembly;
            using var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".Localization.resources.json");
            var resources = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(stream);
            foreach (var language in await languageService.GetAllLanguagesAsync())
                await localizationService.AddOrUpdateLocaleResourceAsync(resources, language.Id);
        }
    }
}

namespace Fendalia.Nop.Utils.SynchronizationHandlerRegistry
{
    /// <summary>
    /// A plugin sends a registered name, an entity id and JSON text, and gets the handler's JSON back.
    /// </summary>
    public static class HubSynchronizationRegistry
    {
        private static readonly ConcurrentDictionary<string, Func<int, string, IServiceProvider, Task<string>>> _queries = new();

        public static void RegisterQuery(string name, Func<int, string, IServiceProvider, Task<string>> handler) => _queries[name] = handler;

        public static async Task<string> QueryAsync(IServiceProvider serviceProvider, string name, int entityId, string data)
        {
            await using var scope = serviceProvider.CreateAsyncScope();
            return await _queries[name](entityId, data, scope.ServiceProvider);
        }
    }
}

namespace Fendalia.Nop.MenuTemplate.Templates
{
    public abstract class BaseFendaliaMenuConsumer : IConsumer<AdminMenuCreatedEvent>
    {
        protected abstract string PluginSystemName { get; }
        protected abstract string PluginTitle { get; }
        protected abstract string ConfigureController { get; }
        protected abstract string ConfigureAction { get; }
        protected abstract string IconClassName { get; }

        public Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
        {
            eventMessage.RootMenuItem.ChildNodes.Add(new AdminMenuItem
            {
                SystemName = PluginSystemName,
                Title = PluginTitle,
                Url = $"/Admin/{ConfigureController}/{ConfigureAction}",
                IconClass = IconClassName
            });
            return Task.CompletedTask;
        }
    }
}
