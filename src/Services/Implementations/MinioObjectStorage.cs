/*
 * Wraps the MinIO client in a few byte-array and bucket operations for the picture and file
 * services. Uploads and downloads pass through in-memory streams. Existence is probed with a stat
 * call whose not-found errors become false. Prefix deletion lists every matching key, then removes
 * them in one batch call. It keeps no state of its own beyond the client.
 */
using Fendalia.Plugin.Misc.MinIO.Services.Interfaces;
using Minio;
using Minio.DataModel.Args;
using Minio.Exceptions;

namespace Fendalia.Plugin.Misc.MinIO.Services.Implementations
{
    public class MinioObjectStorage(IMinioClient minioClient) : IMinioObjectStorage
    {
        private readonly IMinioClient _minioClient = minioClient;

        public async Task PutAsync(string bucket, string objectName, byte[] data, string contentType)
        {
            // The size is passed as data.Length, so the upload knows the full length in advance;
            // an empty array stores a zero-length object.
            using var stream = new MemoryStream(data);
            await _minioClient.PutObjectAsync(new PutObjectArgs().WithBucket(bucket).WithObject(objectName)
                .WithStreamData(stream).WithObjectSize(data.Length).WithContentType(contentType));
        }

        public async Task<byte[]> GetAsync(string bucket, string objectName)
        {
            using var buffer = new MemoryStream();
            // The client hands over the content only inside the callback, so it is copied into
            // buffer there and returned once the call has finished.
            await _minioClient.GetObjectAsync(new GetObjectArgs().WithBucket(bucket).WithObject(objectName)
                .WithCallbackStream(stream => stream.CopyTo(buffer)));
            return buffer.ToArray();
        }

        public Task DeleteAsync(string bucket, string objectName) =>
            _minioClient.RemoveObjectAsync(new RemoveObjectArgs().WithBucket(bucket).WithObject(objectName));

        public async Task EnsureBucketAsync(string bucket)
        {
            // The services call this before each write, so the first write to a new bucket creates
            // it.
            if (!await _minioClient.BucketExistsAsync(new BucketExistsArgs().WithBucket(bucket)))
                await _minioClient.MakeBucketAsync(new MakeBucketArgs().WithBucket(bucket));
        }

        public async Task<bool> ExistsAsync(string bucket, string objectName)
        {
            try
            {
                // A stat reads only metadata, so no content is downloaded to answer the question.
                await _minioClient.StatObjectAsync(new StatObjectArgs().WithBucket(bucket).WithObject(objectName));
                return true;
            }
            catch (MinioException exception) when (exception is ObjectNotFoundException or BucketNotFoundException)
            {
                // A missing bucket counts as a missing object; any other MinIO error still throws.
                return false;
            }
        }

        public async Task DeleteByPrefixAsync(string bucket, string prefix)
        {
            var names = new List<string>();
            // The recursive listing also finds keys in deeper "folders". Example: the prefix
            // "pictures/0000012_" matches "pictures/0000012_0.png".
            await foreach (var item in _minioClient.ListObjectsEnumAsync(new ListObjectsArgs().WithBucket(bucket).WithPrefix(prefix).WithRecursive(true)))
                names.Add(item.Key);

            // RemoveObjects throws on an empty list.
            if (names.Count > 0)
                await _minioClient.RemoveObjectsAsync(new RemoveObjectsArgs().WithBucket(bucket).WithObjects(names));
        }
    }
}
