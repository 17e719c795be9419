/*
 * Payload deserialized from a hub query's JSON; one shape serves save, load, delete and update,
 * each using the fields it needs.
 */
namespace Fendalia.Plugin.Misc.MinIO.InterPluginHandlers.Models
{
    public class FileStorageRequest
    {
        public int? ProductId { get; set; }
        public string ExternalId { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public string Description { get; set; }
        public string ObjectKey { get; set; }
        public byte[] BinaryData { get; set; }
    }
}
