namespace Seldevex.Core.Domain.Models.Reader;

/// <summary>
/// What the reader shows of a message. (009 reads only the unsubscribe information.)
/// </summary>
public class MailRenderModel
{
    public UnsubscribeInfo UnsubscribeInfo { get; set; }
}

/// <summary>
/// How a message is rendered; null renders with the defaults.
/// </summary>
public class MailRenderingOptions
{
}
