using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Authorization;

namespace Seldevex.Core.Domain.Models.Accounts;

public sealed record ImapSignInOption
{
    public ImapSignInOptionKind Kind { get; init; }
    public KnownImapPasswordKind PasswordKind { get; init; }
    public KnownImapSetupHint SetupHint { get; init; }
    public bool IsSetupHintBlocking { get; init; }
    public string? HelpUrl { get; init; }
    public bool ShowsRegions { get; init; }
    public bool RequiresLoginAddress { get; init; }
    public OAuthDiscoveryResult? OAuthDiscovery { get; init; }
}
