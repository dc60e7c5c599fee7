using System;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Authentication;
using Seldevex.Core.Domain.Models.Authorization;

namespace Seldevex.Core.Domain.Models.Accounts;

public sealed class ImapAccountSetupData
{
    public string? DisplayName { get; init; }
    public string? EmailAddress { get; init; }
    public bool ShouldAppendMessagesToSentFolder { get; init; } = true;
    public bool IsMailAccessGranted { get; init; }
    public bool IsCalendarAccessGranted { get; init; }
    public CustomServerInformation? ServerInformation { get; init; }
    public OAuthSetupSession? OAuthSession { get; init; }

    /// <summary>
    /// Builds an account with no mail access and an empty address. Calendar access is granted for
    /// every mode except NotSupportedByAccount, and sent messages are not appended.
    /// </summary>
    public static ImapAccountSetupData CreateLocalOnly(string accountName, ImapCalendarSupportMode calendarSupportMode)
        => new()
        {
            DisplayName = accountName,
            EmailAddress = string.Empty,
            IsMailAccessGranted = false,
            IsCalendarAccessGranted = calendarSupportMode != ImapCalendarSupportMode.NotSupportedByAccount,
            ShouldAppendMessagesToSentFolder = false,
            ServerInformation = new CustomServerInformation
            {
                Id = Guid.NewGuid(),
                IncomingServerType = CustomIncomingServerType.IMAP4,
                CalendarSupportMode = calendarSupportMode,
                MaxConcurrentClients = 5,
                ConnectionPolicyVersion = ImapConnectionPolicyVersion.Corrected
            }
        };
}

public sealed class ExchangeAccountSetupData
{
    public string? DisplayName { get; init; }
    public string? EmailAddress { get; init; }
    public CustomServerInformation? ServerInformation { get; init; }
    public Guid? SignedInAccountId { get; init; }
}
