/*
 * Serves other plug-ins' file requests from one bucket. Each public call hands RunAsync the checks
 * it needs and a body that works through IMinioObjectStorage. RunAsync turns a disabled setting, a
 * missing key or missing data, or any thrown exception into a failure built by the factory it is
 * given. Save makes a new key, while Update and Delete go through ChangeExistingAsync, which first
 * confirms that the object exists. Every success is built by Stored, which marks the file as held
 * outside the host.
 */
using Fendalia.Plugin.Misc.MinIO.Infrastructure.Settings;
using Fendalia.Plugin.Misc.MinIO.InterPluginHandlers.Models;
using Fendalia.Plugin.Misc.MinIO.Services.Interfaces;

namespace Fendalia.Plugin.Misc.MinIO.Services.Implementations
{
    /// <summary>
    /// Keeps other plugins' files in the bucket, below "{prefix}/{storeId}/". Errors come back in the
    /// response; nothing throws out of it.
    /// </summary>
    public class MinioFileService(MinIOSettings settings, IMinioObjectStorage objectStorage) : IMinioFileService
    {
        /// <summary>
        /// Returned in every response; the tests expect "Minio".
        /// </summary>
        private const string ProviderName = "Minio";
        /// <summary>
        /// Every object gets this generic type, whatever its extension.
        /// </summary>
        private const string ContentType = "application/octet-stream";
        private readonly MinIOSettings _settings = settings;
        private readonly IMinioObjectStorage _objectStorage = objectStorage;

        /// <summary>
        /// Runs none of the RunAsync checks, so it succeeds even when storage is off; Enabled
        /// carries the setting itself.
        /// </summary>
        public Task<FileStorageResponse> IsEnabledAsync() =>
            Task.FromResult(new FileStorageResponse { Success = true, Enabled = _settings.Enabled, Provider = ProviderName });

        /// <summary>
        /// Save needs data but no key, because it builds the key itself.
        /// </summary>
        public Task<FileStorageResponse> SaveAsync(int storeId, FileStorageRequest request) => RunAsync(request, false, true, async () =>
        {
            // Example: prefix "pictures", store 3, FileName "a" and FileExtension ".pdf" give
            // "pictures/3/<32 hex digits>/a.pdf". The guid folder keeps two saves of the same name
            // apart, and TrimStart makes ".pdf" and "pdf" give the same key.
            var objectKey = $"{_settings.Prefix}/{storeId}/{Guid.NewGuid():N}/{request.FileName}.{request.FileExtension?.TrimStart('.')}";
            // The bucket is created on the first save that finds it absent.
            await _objectStorage.EnsureBucketAsync(_settings.BucketName);
            await _objectStorage.PutAsync(_settings.BucketName, objectKey, request.BinaryData, ContentType);
            return Stored(objectKey);
        }, Failed);

        /// <summary>
        /// Load needs only the key and does not check that the object exists, so a missing object
        /// fails through the client's exception, which RunAsync turns into ErrorMessage; Success
        /// stays false.
        /// </summary>
        public Task<FileStorageLoadResponse> LoadAsync(int storeId, FileStorageRequest request) => RunAsync(request, true, false, async () => new FileStorageLoadResponse
        {
            Success = true,
            Provider = ProviderName,
            ObjectKey = request.ObjectKey,
            BinaryData = await _objectStorage.GetAsync(_settings.BucketName, request.ObjectKey)
        }, message => new FileStorageLoadResponse { Provider = ProviderName, ErrorMessage = message });

        /// <summary>
        /// Delete needs a key but no data.
        /// </summary>
        public Task<FileStorageResponse> DeleteAsync(int storeId, FileStorageRequest request) =>
            ChangeExistingAsync(request, false, () => _objectStorage.DeleteAsync(_settings.BucketName, request.ObjectKey));

        /// <summary>
        /// Update needs both key and data and overwrites the object under the same key.
        /// </summary>
        public Task<FileStorageResponse> UpdateAsync(int storeId, FileStorageRequest request) =>
            ChangeExistingAsync(request, true, () => _objectStorage.PutAsync(_settings.BucketName, request.ObjectKey, request.BinaryData, ContentType));

        /// <summary>
        /// The object must be there already: a missing key is an error.
        /// </summary>
        private Task<FileStorageResponse> ChangeExistingAsync(FileStorageRequest request, bool needsData, Func<Task> change) => RunAsync(request, true, needsData, async () =>
        {
            // Checking first means Update cannot create a new object under an unknown key, and
            // Delete reports "not found" instead of succeeding.
            if (!await _objectStorage.ExistsAsync(_settings.BucketName, request.ObjectKey))
                return Failed($"Object '{request.ObjectKey}' was not found.");

            await change();
            return Stored(request.ObjectKey);
        }, Failed);

        /// <summary>
        /// The checks run in this order, so a request to a disabled store reports only "disabled",
        /// even when its fields are missing. Example: an empty request to Save with storage on
        /// gives "BinaryData is required.".
        /// </summary>
        private async Task<T> RunAsync<T>(FileStorageRequest request, bool needsKey, bool needsData, Func<Task<T>> action, Func<string, T> failed)
        {
            if (!_settings.Enabled)
                return failed("MinIO storage is disabled.");
            if (needsKey && string.IsNullOrEmpty(request.ObjectKey))
                return failed("ObjectKey is required.");
            if (needsData && request.BinaryData == null)
                return failed("BinaryData is required.");

            try
            {
                return await action();
            }
            catch (Exception ex)
            {
                // Only the message is kept; the exception type and stack trace are dropped.
                return failed(ex.Message);
            }
        }

        private static FileStorageResponse Stored(string objectKey) =>
            new() { Success = true, Enabled = true, StoredExternally = true, Provider = ProviderName, ObjectKey = objectKey };

        /// <summary>
        /// Failed reports the real setting, while Stored always says Enabled, because it is reached
        /// only after the enabled check.
        /// </summary>
        private FileStorageResponse Failed(string message) =>
            new() { Enabled = _settings.Enabled, Provider = ProviderName, ErrorMessage = message };
    }
}
