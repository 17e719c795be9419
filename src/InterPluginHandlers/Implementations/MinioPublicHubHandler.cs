/*
 * Adapts string-based hub queries to the file service: each handler deserializes the JSON payload
 * into a request, calls the matching service method with the store id and serializes the typed
 * result back to JSON. A payload that deserializes to null yields a failed response naming the
 * provider instead of a service call.
 */
using System.Text.Json;
using Fendalia.Plugin.Misc.MinIO.InterPluginHandlers.Models;
using Fendalia.Plugin.Misc.MinIO.Services.Interfaces;

namespace Fendalia.Plugin.Misc.MinIO.InterPluginHandlers.Implementations
{
    public class MinioPublicHubHandler
    {
        /// <summary>
        /// Reported as Provider in the error responses built here.
        /// </summary>
        private const string ProviderName = "Minio";
        private readonly IMinioFileService _minioFileService;

        public MinioPublicHubHandler(IMinioFileService minioFileService)
        {
            _minioFileService = minioFileService;
        }

        /// <summary>
        /// The payload is ignored; only the service's enabled state is returned.
        /// </summary>
        public async Task<string> HandleIsEnabledAsync(string data, IServiceProvider serviceProvider)
        {
            var result = await _minioFileService.IsEnabledAsync();
            return JsonSerializer.Serialize(result);
        }

        public async Task<string> HandleSaveAsync(int storeId, string data, IServiceProvider serviceProvider)
        {
            // Deserialize returns null for the literal JSON null, the case handled below;
            // malformed JSON throws instead. Default options match property names
            // case-sensitively.
            var request = JsonSerializer.Deserialize<FileStorageRequest>(data);
            if (request == null)
            {
                return ErrorResponse("Invalid request payload.");
            }

            var result = await _minioFileService.SaveAsync(storeId, request);
            return JsonSerializer.Serialize(result);
        }

        public async Task<string> HandleLoadAsync(int storeId, string data, IServiceProvider serviceProvider)
        {
            var request = JsonSerializer.Deserialize<FileStorageRequest>(data);
            if (request == null)
            {
                // Load uses its own response type so callers deserialize the same shape for this
                // query on both the error and success paths.
                return ErrorLoadResponse("Invalid request payload.");
            }

            var result = await _minioFileService.LoadAsync(storeId, request);
            return JsonSerializer.Serialize(result);
        }

        public async Task<string> HandleDeleteAsync(int storeId, string data, IServiceProvider serviceProvider)
        {
            var request = JsonSerializer.Deserialize<FileStorageRequest>(data);
            if (request == null)
            {
                return ErrorResponse("Invalid request payload.");
            }

            var result = await _minioFileService.DeleteAsync(storeId, request);
            return JsonSerializer.Serialize(result);
        }

        public async Task<string> HandleUpdateAsync(int storeId, string data, IServiceProvider serviceProvider)
        {
            var request = JsonSerializer.Deserialize<FileStorageRequest>(data);
            if (request == null)
            {
                return ErrorResponse("Invalid request payload.");
            }

            var result = await _minioFileService.UpdateAsync(storeId, request);
            return JsonSerializer.Serialize(result);
        }

        /// <summary>
        /// Builds the failure JSON shared by save, delete and update; Enabled and StoredExternally
        /// stay false.
        /// </summary>
        private static string ErrorResponse(string message)
        {
            var response = new FileStorageResponse
            {
                Success = false,
                Provider = ProviderName,
                ErrorMessage = message
            };
            return JsonSerializer.Serialize(response);
        }

        /// <summary>
        /// Same as ErrorResponse but in the load response shape, with ObjectKey and BinaryData left
        /// null.
        /// </summary>
        private static string ErrorLoadResponse(string message)
        {
            var response = new FileStorageLoadResponse
            {
                Success = false,
                Provider = ProviderName,
                ErrorMessage = message
            };
            return JsonSerializer.Serialize(response);
        }
    }
}
