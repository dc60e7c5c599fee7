/*
 * Importance of a mail; Low, not Normal, is the default value.
 */
namespace Seldevex.Core.Domain.Enums;

public enum MailImportance
{
    Low,
    Normal,
    High
}
