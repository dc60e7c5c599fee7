/*
 * A class for a known IMAP provider's region; it declares no members.
 */
namespace Seldevex.Core.Domain.Models.Connectivity;

public class KnownImapProviderRegion
{
}
