using System;
using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Users;

public sealed class ReplaceUserMailboxesRequestDto
{
    /// <summary>
    /// Defaults to an empty list, so a body without Mailboxes is treated as replacing with nothing,
    /// not as null.
    /// </summary>
    public List<UserMailboxSyncItemDto> Mailboxes { get; init; } = new();
}

public sealed record UserMailboxSyncListDto(IReadOnlyList<UserMailboxSyncItemDto> Mailboxes);

public sealed class UserMailboxSyncItemDto
{
    /// <summary>
    /// Null when the mailbox has no id yet.
    /// </summary>
    public Guid? MailboxId { get; init; }
    public string Address { get; init; } = string.Empty;
    public int ProviderType { get; init; }
    public int SpecialImapProvider { get; init; }
    public string? AccountName { get; init; }
    public string? SenderName { get; init; }
    public string? AccountColorHex { get; init; }
    public int SortOrder { get; init; }
    public bool IsCalendarAccessGranted { get; init; }
    public int CalendarSupportMode { get; init; }

    public string? IncomingServer { get; init; }
    /// <summary>
    /// Ports are strings here, so numeric validation is left to the consumer.
    /// </summary>
    public string? IncomingServerPort { get; init; }
    public string? IncomingServerUsername { get; init; }
    public int? IncomingServerSocketOption { get; init; }
    public int? IncomingAuthenticationMethod { get; init; }

    public string? OutgoingServer { get; init; }
    public string? OutgoingServerPort { get; init; }
    public string? OutgoingServerUsername { get; init; }
    public int? OutgoingServerSocketOption { get; init; }
    public int? OutgoingAuthenticationMethod { get; init; }

    public string? CalDavServiceUrl { get; init; }
    public string? CalDavUsername { get; init; }
    public string? ProxyServer { get; init; }
    public string? ProxyServerPort { get; init; }
    public int? MaxConcurrentClients { get; init; }
    /// <summary>
    /// Nullable flags let a sender leave a setting unspecified rather than forcing false.
    /// </summary>
    public bool? IsMailAccessGranted { get; init; }
    public bool? ShouldAppendMessagesToSentFolder { get; init; }
    public bool? IsNotificationsEnabled { get; init; }
    public bool? IsFocusedInboxEnabled { get; init; }
    public bool? IsSignatureEnabled { get; init; }
    public bool? IsTaskbarBadgeEnabled { get; init; }
    public bool? IsJumpListEnabled { get; init; }
    public Guid? SignatureIdForNewMessages { get; init; }
    public Guid? SignatureIdForFollowingMessages { get; init; }
    /// <summary>
    /// A null list differs from an empty one: null sends no signature data, while empty states
    /// there are none.
    /// </summary>
    public List<UserMailboxSignatureSyncItemDto>? Signatures { get; init; }
    public List<UserMailboxFolderSyncItemDto>? Folders { get; init; }
}

public sealed class UserMailboxSignatureSyncItemDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string HtmlBody { get; init; } = string.Empty;
}

public sealed class UserMailboxFolderSyncItemDto
{
    public string RemoteFolderId { get; init; } = string.Empty;
    public bool IsSticky { get; init; }
    public bool IsHidden { get; init; }
    public int Order { get; init; }
    public bool ShowUnreadCount { get; init; }
    public bool IsJumpListEnabled { get; init; }
}
