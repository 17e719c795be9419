namespace Fendalia.Plugin.Misc.MinIO.Services.Helpers
{
    public static class MinioEndpointHelper
    {
        /// <summary>
        /// "http://127.0.0.1:9000" gives ("127.0.0.1:9000", false); an https URL uses SSL.
        /// </summary>
        public static (string endpoint, bool useSsl) Parse(string url)
        {
            var uri = new Uri(url);
            return (uri.Authority, uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
