using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Pairs a connection security choice with its display text for a picker; both values are fixed
/// once built.
/// </summary>
public class ImapConnectionSecurityModel
{
    public ImapConnectionSecurityModel(ImapConnectionSecurity imapConnectionSecurity, string displayName)
    {
        ImapConnectionSecurity = imapConnectionSecurity;
        DisplayName = displayName;
    }

    public ImapConnectionSecurity ImapConnectionSecurity { get; }
    public string DisplayName { get; }
}
