/*
 * Object operations within a named bucket: put, get, delete, existence check, deletion by key
 * prefix, and ensuring the bucket; data travels as whole byte arrays.
 */
namespace Fendalia.Plugin.Misc.MinIO.Services.Interfaces
{
    public interface IMinioObjectStorage
    {
        Task PutAsync(string bucket, string objectName, byte[] data, string contentType);
        Task<byte[]> GetAsync(string bucket, string objectName);
        Task DeleteAsync(string bucket, string objectName);
        Task EnsureBucketAsync(string bucket);
        Task<bool> ExistsAsync(string bucket, string objectName);
        Task DeleteByPrefixAsync(string bucket, string prefix);
    }
}
