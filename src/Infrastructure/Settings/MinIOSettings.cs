/*
 * Stored MinIO connection settings; Enabled defaults to false, and new instances get default
 * bucket and prefix values.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.MinIO.Infrastructure.Settings
{
    public class MinIOSettings: ISettings
    {
        public bool Enabled { get; set; }
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string BucketName { get; set; } = "nop-media";
        public string Prefix { get; set; } = "pictures";
    }
}
