/*
 * File-storage operations the hub handler calls; all but IsEnabledAsync take the store id and a
 * request, and load returns the bytes in its own response type.
 */
using Fendalia.Plugin.Misc.MinIO.InterPluginHandlers.Models;

namespace Fendalia.Plugin.Misc.MinIO.Services.Interfaces
{
    public interface IMinioFileService
    {
        Task<FileStorageResponse> IsEnabledAsync();
        Task<FileStorageResponse> SaveAsync(int storeId, FileStorageRequest request);
        Task<FileStorageLoadResponse> LoadAsync(int storeId, FileStorageRequest request);
        Task<FileStorageResponse> DeleteAsync(int storeId, FileStorageRequest request);
        Task<FileStorageResponse> UpdateAsync(int storeId, FileStorageRequest request);
    }
}
