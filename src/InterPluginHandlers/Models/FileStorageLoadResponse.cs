/*
 * Result of a load query, serialized to JSON by the hub handler, carrying the object key and its
 * bytes or an error message.
 */
namespace Fendalia.Plugin.Misc.MinIO.InterPluginHandlers.Models
{
    public class FileStorageLoadResponse
    {
        public bool Success { get; set; }
        public string Provider { get; set; }
        public string ObjectKey { get; set; }
        public byte[] BinaryData { get; set; }
        public string ErrorMessage { get; set; }
    }
}
