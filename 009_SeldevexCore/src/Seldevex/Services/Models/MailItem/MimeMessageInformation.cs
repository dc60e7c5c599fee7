using MimeKit;

namespace Seldevex.Services.Models.MailItem;

/// <summary>
/// A parsed MIME message and the file it was read from.
/// </summary>
public sealed class MimeMessageInformation
{
    public MimeMessageInformation(MimeMessage mimeMessage, string path)
    {
        MimeMessage = mimeMessage;
        Path = path;
    }

    public MimeMessage MimeMessage { get; }

    public string Path { get; }
}
