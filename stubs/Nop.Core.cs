// Stands in for nopCommerce's Nop.Core.
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;

namespace Nop.Core
{
    public interface IWebHelper { string GetStoreLocation(); }

    /// <summary>
    /// The nopCommerce interface gives the current store; this one has no members.
    /// </summary>
    public interface IStoreContext { }

    public interface IWorkContext { Task<Customer> GetCurrentCustomerAsync(); }

    public class StoreContext : IStoreContext { }

    /// <summary>
    /// The current customer is the admin unless the request's X-Customer header names another.
    /// </summary>
    public class WorkContext(IHttpContextAccessor httpContextAccessor) : IWorkContext, IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;

        /// <summary>
        /// nopCommerce takes the customer from authentication or the guest cookie; this stub reads
        /// only the header and builds a new Customer on every call.
        /// </summary>
        public Task<Customer> GetCurrentCustomerAsync() => Task.FromResult(new Customer
        {
            Username = _httpContextAccessor.HttpContext?.Request.Headers["X-Customer"].FirstOrDefault() ?? "admin"
        });

        public string GetStoreLocation() => $"{_httpContextAccessor.HttpContext?.Request.Scheme}://{_httpContextAccessor.HttpContext?.Request.Host}/";
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings { }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer { public string Username { get; set; } }
}

namespace Nop.Core.Domain.Localization
{
    public class Language { public int Id { get; set; } }
}

namespace Nop.Core.Domain.Media
{
    public class Picture
    {
        public int Id { get; set; }
        public string MimeType { get; set; }
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        int Order { get; }
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
    }

    public interface INopFileProvider { string MapPath(string path); }

    public class NopFileProvider(string rootPath) : INopFileProvider
    {
        private readonly string _rootPath = rootPath;

        public string MapPath(string path) => Path.Combine(_rootPath, path.TrimStart('~', '/'));

        public static T ReadJson<T>(string path, T fallback) =>
            File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) : fallback;

        public static Task WriteJsonAsync(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.WriteAllTextAsync(path, JsonSerializer.Serialize(value));
        }
    }
}
