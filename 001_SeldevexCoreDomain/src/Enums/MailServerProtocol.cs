/*
 * Protocols a mail server setting or connection can use.
 */
namespace Seldevex.Core.Domain.Enums;

public enum MailServerProtocol
{
    Imap,
    Smtp,
    Pop3,
    CalDav,
    CardDav,
}
