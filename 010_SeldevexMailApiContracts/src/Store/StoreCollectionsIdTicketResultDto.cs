using System;

namespace Seldevex.Mail.Api.Contracts.Store;

/// <summary>
/// The ticket is valid only until ExpiresAtUtc.
/// </summary>
public sealed record StoreCollectionsIdTicketResultDto(
    string ServiceTicket,
    string PublisherUserId,
    DateTimeOffset ExpiresAtUtc);
