namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// What kind of server a finding is about. Shared by both the plain and the Outlook version
/// of the setup screen, which is why it lives with the other setup models rather than under
/// one setup checker.
/// </summary>
public enum AccountRouteFindingKind
{
    /// <summary>
    /// Implicit values 0 to 3; inserting a member shifts those after it.
    /// </summary>
    MailServer,
    SignIn,
    Calendar,
    Contacts
}
