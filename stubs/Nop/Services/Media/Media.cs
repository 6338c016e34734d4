// Stand-in for the host's pictures (served by the host at /images/{id}) and downloads.
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Media;
using Nop.Data;

namespace Nop.Services.Media;

public interface IPictureService
{
    Task<Picture> GetPictureByIdAsync(int pictureId);
    Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true, string storeLocation = null, PictureType defaultPictureType = PictureType.Entity);
    Task DeletePictureAsync(Picture picture);
}

/// <summary>
/// A missing picture gives an empty URL here whatever showDefaultPicture says; the host's service
/// returns its default picture URL in that case.
/// </summary>
public class PictureService(IRepository<Picture> pictures, IRepository<PictureBinary> binaries) : IPictureService
{
    public Task<Picture> GetPictureByIdAsync(int pictureId) => Task.FromResult(pictures.Table.FirstOrDefault(p => p.Id == pictureId));

    // the host serves the picture itself (no resizing); targetSize only tells the page how large it is shown
    public async Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true, string storeLocation = null, PictureType defaultPictureType = PictureType.Entity) =>
        await GetPictureByIdAsync(pictureId) == null ? "" : $"{storeLocation?.TrimEnd('/')}/images/{pictureId}";

    public async Task DeletePictureAsync(Picture picture)
    {
        await binaries.DeleteAsync(b => b.PictureId == picture.Id);
        await pictures.DeleteAsync(picture);
    }
}

public interface IDownloadService
{
    Task<Download> GetDownloadByGuidAsync(Guid downloadGuid);
    Task InsertDownloadAsync(Download download);
    Task DeleteDownloadAsync(Download download);
    Task<byte[]> GetDownloadBitsAsync(IFormFile file);
}

public class DownloadService(IRepository<Download> downloads) : IDownloadService
{
    public Task<Download> GetDownloadByGuidAsync(Guid downloadGuid) =>
        Task.FromResult(downloadGuid == Guid.Empty ? null : downloads.Table.FirstOrDefault(d => d.DownloadGuid == downloadGuid));

    public Task InsertDownloadAsync(Download download) => downloads.InsertAsync(download);
    public Task DeleteDownloadAsync(Download download) => downloads.DeleteAsync(download);

    public async Task<byte[]> GetDownloadBitsAsync(IFormFile file)
    {
        using var stream = new MemoryStream();
        await file.CopyToAsync(stream);
        return stream.ToArray();
    }
}
