/*
 * Tone of a mail filter action: attention, success, caution or critical.
 */
namespace Seldevex.Core.Domain.Presentation;

public enum MailFilterActionTone
{
    Attention,
    Success,
    Caution,
    Critical
}
