namespace Seldevex.Core.Domain.Enums;

/// <summary>
/// Whether a mail rule needs all of its conditions or any one of them.
/// </summary>
public enum MailFilterMatchMode
{
    All,
    Any
}
