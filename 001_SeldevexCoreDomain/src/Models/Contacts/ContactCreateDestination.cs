using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Contacts;

/// <summary>
/// An address book a new contact can be saved to.
/// </summary>
public record ContactCreateDestination(Guid MailAccountId, Guid AddressBookId, ContactSourceKind SourceKind, string DisplayName, bool IsReadOnly, bool IsDefault);

public record ContactQueryFilter(string NameQuery = null, Guid? ListId = null, Guid? CategoryId = null, bool FavoritesOnly = false);
