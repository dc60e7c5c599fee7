/*
 * Where a recipient suggestion comes from: contacts, history or a list.
 */
namespace Seldevex.Core.Domain.Models.Contacts;

public enum RecipientSuggestionSource
{
    Contact,
    History,
    List
}
