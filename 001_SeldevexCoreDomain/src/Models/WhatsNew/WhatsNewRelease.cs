/*
 * A class for a what's-new release; it declares no members.
 */
namespace Seldevex.Core.Domain.Models.WhatsNew;

public class WhatsNewRelease
{
}
