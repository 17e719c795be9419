/*
 * Holds the configure form's fields; the tests post one and expect the same values back from the
 * saved settings.
 */
namespace Fendalia.Plugin.Misc.MinIO.Presentation.Models
{
    public class ConfigurationModel
    {
        public bool Enabled { get; set; }
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string BucketName { get; set; }
        public string Prefix { get; set; }
    }
}
