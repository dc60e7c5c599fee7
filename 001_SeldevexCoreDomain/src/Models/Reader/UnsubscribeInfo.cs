namespace Seldevex.Core.Domain.Models.Reader;

public class UnsubscribeInfo
{
    public string HttpLink { get; set; }
    public string MailToLink { get; set; }

    /// <summary>
    /// Whether the mail supports One-Click unsubscribe.
    /// </summary>
    public bool IsOneClick { get; set; }

    /// <summary>
    /// True when either link exists; IsOneClick does not affect it, and an empty string still
    /// counts as present.
    /// </summary>
    public bool CanUnsubscribe => HttpLink != null || MailToLink != null;
}
