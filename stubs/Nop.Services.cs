// Stands in for nopCommerce's Nop.Services.
using Microsoft.AspNetCore.Http;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Infrastructure;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>() where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task ClearCacheAsync();
    }

    /// <summary>
    /// Keeps each settings class as a JSON file under App_Data/Settings, while nopCommerce keeps
    /// settings in the database behind a cache; ClearCacheAsync here clears nothing.
    /// </summary>
    public class SettingService(INopFileProvider fileProvider) : ISettingService
    {
        private readonly INopFileProvider _fileProvider = fileProvider;

        private string GetPath<T>() => _fileProvider.MapPath($"~/App_Data/Settings/{typeof(T).Name}.json");

        public Task<T> LoadSettingAsync<T>() where T : ISettings, new() => Task.FromResult(NopFileProvider.ReadJson(GetPath<T>(), new T()));

        public Task SaveSettingAsync<T>(T settings) where T : ISettings, new() => NopFileProvider.WriteJsonAsync(GetPath<T>(), settings);

        public Task DeleteSettingAsync<T>() where T : ISettings, new() => Task.Run(() => File.Delete(GetPath<T>()));

        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILanguageService { Task<IList<Language>> GetAllLanguagesAsync(); }

    public class LanguageService : ILanguageService
    {
        /// <summary>
        /// Always gives one language with id 1, where nopCommerce reads its languages from the
        /// database.
        /// </summary>
        public Task<IList<Language>> GetAllLanguagesAsync() => Task.FromResult<IList<Language>>([new Language { Id = 1 }]);
    }

    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int languageId);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix);
    }

    /// <summary>
    /// The current language is the one language (id 1); a missing resource reads as its name.
    /// </summary>
    public class LocalizationService(INopFileProvider fileProvider) : ILocalizationService
    {
        private readonly string _path = fileProvider.MapPath("~/App_Data/LocaleResources.json");

        private Dictionary<int, Dictionary<string, string>> Load() => NopFileProvider.ReadJson(_path, new Dictionary<int, Dictionary<string, string>>());

        public Task<string> GetResourceAsync(string resourceKey) =>
            Task.FromResult(Load().GetValueOrDefault(1)?.GetValueOrDefault(resourceKey) ?? resourceKey);

        public Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int languageId)
        {
            var all = Load();
            var language = all.TryGetValue(languageId, out var found) ? found : all[languageId] = [];
            foreach (var (name, value) in resources)
                language[name] = value;
            return NopFileProvider.WriteJsonAsync(_path, all);
        }

        public Task DeleteLocaleResourcesAsync(string resourceNamePrefix)
        {
            var all = Load();
            foreach (var language in all.Values)
                foreach (var name in language.Keys.Where(key => key.StartsWith(resourceNamePrefix)))
                    language.Remove(name);
            return NopFileProvider.WriteJsonAsync(_path, all);
        }
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService { Task<bool> IsAdminAsync(Customer customer); }

    public class CustomerService : ICustomerService
    {
        /// <summary>
        /// Admin here means the user name "admin"; nopCommerce checks the customer's Administrators
        /// role instead.
        /// </summary>
        public Task<bool> IsAdminAsync(Customer customer) => Task.FromResult(customer.Username == "admin");
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService { void SuccessNotification(string message); }

    public class NotificationService(IHttpContextAccessor httpContextAccessor) : INotificationService
    {
        private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;

        /// <summary>
        /// Keeps only the last message, in HttpContext.Items; nopCommerce queues notifications in
        /// TempData.
        /// </summary>
        public void SuccessNotification(string message) => _httpContextAccessor.HttpContext.Items["Notification"] = message;
    }
}

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        Task<Picture> InsertPictureAsync(byte[] pictureBinary, string mimeType);
        Task<Picture> GetPictureByIdAsync(int pictureId);
        Task<byte[]> LoadPictureBinaryAsync(Picture picture);
        Task DeletePictureAsync(Picture picture);
    }

    /// <summary>
    /// Records pictures as JSON files named by id and numbers each new one as the highest id plus
    /// one; nopCommerce keeps picture records in the database.
    /// </summary>
    public class PictureService(INopFileProvider fileProvider) : IPictureService
    {
        private readonly INopFileProvider _fileProvider = fileProvider;

        private string GetPath(object fileName) => _fileProvider.MapPath($"~/App_Data/Pictures/{fileName}");

        private string GetFilePath(int pictureId, string mimeType) => GetPath(GetFileName(pictureId, mimeType));

        protected static string GetFileName(int pictureId, string mimeType) => $"{pictureId:0000000}_0.{mimeType.Split('/').Last()}";

        public async Task<Picture> InsertPictureAsync(byte[] pictureBinary, string mimeType)
        {
            var ids = Directory.CreateDirectory(GetPath("")).GetFiles("*.json").Select(file => int.Parse(Path.GetFileNameWithoutExtension(file.Name)));
            var picture = new Picture { Id = ids.DefaultIfEmpty().Max() + 1, MimeType = mimeType };
            await NopFileProvider.WriteJsonAsync(GetPath($"{picture.Id}.json"), picture);
            await SavePictureInFileAsync(picture.Id, pictureBinary, mimeType);
            return picture;
        }

        public Task<Picture> GetPictureByIdAsync(int pictureId) => Task.FromResult(NopFileProvider.ReadJson<Picture>(GetPath($"{pictureId}.json"), null));

        public Task<byte[]> LoadPictureBinaryAsync(Picture picture) => LoadPictureFromFileAsync(picture.Id, picture.MimeType);

        public async Task DeletePictureAsync(Picture picture)
        {
            await DeletePictureOnFileSystemAsync(picture);
            File.Delete(GetPath($"{picture.Id}.json"));
        }

        protected virtual Task SavePictureInFileAsync(int pictureId, byte[] pictureBinary, string mimeType) =>
            File.WriteAllBytesAsync(GetFilePath(pictureId, mimeType), pictureBinary);

        protected virtual async Task<byte[]> LoadPictureFromFileAsync(int pictureId, string mimeType)
        {
            var path = GetFilePath(pictureId, mimeType);
            return File.Exists(path) ? await File.ReadAllBytesAsync(path) : [];
        }

        protected virtual Task DeletePictureOnFileSystemAsync(Picture picture) => Task.Run(() => File.Delete(GetFilePath(picture.Id, picture.MimeType)));
    }
}

namespace Nop.Services.Plugins
{
    public abstract class BasePlugin
    {
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual string GetConfigurationPageUrl() => null;
    }
}

namespace Nop.Services.Common
{
    public interface IMiscPlugin { }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T> { Task HandleEventAsync(T eventMessage); }
}
