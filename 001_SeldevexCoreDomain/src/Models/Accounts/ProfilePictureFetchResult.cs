namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Outcome of one attempt to download an account's profile picture.
/// <see cref="ImageData"/> is null whenever the download did not
/// produce an image.
/// </summary>
public sealed record ProfilePictureFetchResult(
    ProfilePictureFetchStatus Status,
    byte[]? ImageData = null)
{
    /// <summary>
    /// The provider has no photo for this account.
    /// </summary>
    public static ProfilePictureFetchResult ConfirmedAbsent { get; }
        = new(ProfilePictureFetchStatus.ConfirmedAbsent);

    /// <summary>
    /// A genuine download failure (network, server error, etc.).
    /// </summary>
    public static ProfilePictureFetchResult FetchFailed { get; }
        = new(ProfilePictureFetchStatus.FetchFailed);

    /// <summary>
    /// Image bytes downloaded successfully.
    /// </summary>
    public static ProfilePictureFetchResult Downloaded(byte[] imageData)
        => new(ProfilePictureFetchStatus.Downloaded, imageData);
}
