using Fendalia.Plugin.Misc.MinIO.Infrastructure.Settings;
using Fendalia.Plugin.Misc.MinIO.Services.Interfaces;
using Nop.Core.Domain.Media;
using Nop.Core.Infrastructure;
using Nop.Services.Media;

namespace Fendalia.Plugin.Misc.MinIO.Services.Implementations
{
    /// <summary>
    /// The host's picture service, with the binaries in the bucket under the prefix instead of on disk.
    /// </summary>
    public class MinIOPictureService(MinIOSettings settings, IMinioObjectStorage objectStorage, INopFileProvider fileProvider)
        : PictureService(fileProvider)
    {
        private readonly MinIOSettings _settings = settings;
        private readonly IMinioObjectStorage _objectStorage = objectStorage;

        private string GetObjectName(int pictureId, string mimeType) => $"{_settings.Prefix}/{GetFileName(pictureId, mimeType)}";

        protected override async Task SavePictureInFileAsync(int pictureId, byte[] pictureBinary, string mimeType)
        {
            await _objectStorage.EnsureBucketAsync(_settings.BucketName);
            await _objectStorage.PutAsync(_settings.BucketName, GetObjectName(pictureId, mimeType), pictureBinary, mimeType);
        }

        protected override async Task<byte[]> LoadPictureFromFileAsync(int pictureId, string mimeType)
        {
            var objectName = GetObjectName(pictureId, mimeType);
            return await _objectStorage.ExistsAsync(_settings.BucketName, objectName)
                ? await _objectStorage.GetAsync(_settings.BucketName, objectName)
                : [];
        }

        /// <summary>
        /// Removes every object of the picture: all of their names start with its id.
        /// </summary>
        protected override Task DeletePictureOnFileSystemAsync(Picture picture) =>
            _objectStorage.DeleteByPrefixAsync(_settings.BucketName, $"{_settings.Prefix}/{picture.Id:0000000}_");
    }
}
