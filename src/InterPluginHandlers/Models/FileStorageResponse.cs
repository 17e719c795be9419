/*
 * Result of the is-enabled, save, delete and update queries; the hub handler's own error responses
 * set only Provider and ErrorMessage, with Success false.
 */
namespace Fendalia.Plugin.Misc.MinIO.InterPluginHandlers.Models
{
    public class FileStorageResponse
    {
        public bool Success { get; set; }
        public bool Enabled { get; set; }
        public bool StoredExternally { get; set; }
        public string Provider { get; set; }
        public string ObjectKey { get; set; }
        public string ErrorMessage { get; set; }
    }
}
