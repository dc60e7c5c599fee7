using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Static, DB-free description of the capabilities, quirks and current
/// maturity of a mail provider.
///
/// Immutable: every flag is set once, through an initializer.
/// </summary>
public sealed record MailProviderTraits
{
    /// <summary>
    /// Authenticates through the browser.
    /// </summary>
    public bool UsesInteractiveOAuth { get; init; }

    /// <summary>
    /// The provider itself serves the mailbox modes.
    /// </summary>
    public bool ServesModesFromProvider { get; init; }

    /// <summary>
    /// Provider-backed contact collection. <see langword="null"/> means the
    /// provider has none.
    /// </summary>
    public ContactSourceKind? ProviderContactSource { get; init; }

    /// <summary>
    /// Provider task list. <see langword="null"/> means the provider has none.
    /// </summary>
    public TaskSourceKind? ProviderTaskSource { get; init; }

    /// <summary>
    /// The provider manages its own contact collections.
    /// </summary>
    public bool ManagesProviderContactCollections { get; init; }

    /// <summary>
    /// The provider manages the steps of its tasks.
    /// </summary>
    public bool ManagesProviderTaskSteps { get; init; }

    /// <summary>
    /// DAV discovery is offered for this provider.
    /// </summary>
    public bool SupportsDavIntegration { get; init; }

    /// <summary>
    /// Accepting or declining an invitation is answered through the provider.
    /// </summary>
    public bool AnswersInvitationsThroughProvider { get; init; }

    /// <summary>
    /// Archiving needs a dedicated Archive folder.
    /// </summary>
    public bool ArchiveRequiresArchiveFolder { get; init; }

    /// <summary>
    /// Junk is a folder move rather than a flag on the message.
    /// </summary>
    public bool MovesJunkAsFolderMove { get; init; }

    /// <summary>
    /// Colour categories are mirrored into the provider's own master list.
    /// </summary>
    public bool SupportsCategorySync { get; init; }

    /// <summary>
    /// Send-as aliases are synchronised for this provider.
    /// </summary>
    public bool SupportsAliasSync { get; init; }

    /// <summary>
    /// The account display name is synchronised for this provider.
    /// </summary>
    public bool SupportsProfileInfoSync { get; init; }

    /// <summary>
    /// Focused/Other filtering exists at all.
    /// </summary>
    public bool SupportsFocusedInbox { get; init; }

    /// <summary>
    /// Server-side mail filters are offered.
    /// </summary>
    public bool SupportsProviderMailFilters { get; init; }

    /// <summary>
    /// Declined meetings are removed from the calendar.
    /// </summary>
    public bool RemovesDeclinedEvents { get; init; }

    /// <summary>
    /// A message can be stored in several folders at once.
    /// </summary>
    public bool StoresMessageInSeveralFolders { get; init; }

    /// <summary>
    /// Tasks and contacts share the account's quota window.
    /// </summary>
    public bool UsesQuotaWindowForTasksAndContacts { get; init; }

    /// <summary>
    /// How complete the live behaviour behind this provider is.
    /// </summary>
    public LiveCoverageKind LiveCoverage { get; init; }

    /// <summary>
    /// A provider that declares nothing, so an unmapped value degrades to
    /// "no special treatment" rather than throwing.
    /// </summary>
    public static MailProviderTraits None { get; } = new();
}
