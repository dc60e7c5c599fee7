namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Sender name, profile picture and address of an account.
/// </summary>
public record ProfileInformation(
    string SenderName,
    ProfilePictureFetchResult ProfilePicture,
    string AccountAddress);
