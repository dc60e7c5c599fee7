using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Pairs an authentication method with the text shown for it, so a picker can bind to the label and
/// read back the enum value.
/// </summary>
public class ImapAuthenticationMethodModel
{
    public ImapAuthenticationMethodModel(ImapAuthenticationMethod imapAuthenticationMethod, string displayName)
    {
        ImapAuthenticationMethod = imapAuthenticationMethod;
        DisplayName = displayName;
    }

    public ImapAuthenticationMethod ImapAuthenticationMethod { get; }
    public string DisplayName { get; }
}
