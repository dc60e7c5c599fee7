using System;
using System.IO;
using MimeKit;

namespace Seldevex.Services.Extensions;

public static class MimeExtensions
{
    /// <summary>
    /// The whole message, as written to a MIME file, in base64.
    /// </summary>
    public static string GetBase64MimeMessage(this MimeMessage message)
    {
        using var stream = new MemoryStream();
        message.WriteTo(FormatOptions.Default, stream);
        return Convert.ToBase64String(stream.ToArray());
    }

    /// <summary>
    /// The message <see cref="GetBase64MimeMessage"/> wrote.
    /// </summary>
    public static MimeMessage GetMimeMessageFromBase64(string base64)
    {
        using var stream = new MemoryStream(Convert.FromBase64String(base64));
        return MimeMessage.Load(stream);
    }
}
