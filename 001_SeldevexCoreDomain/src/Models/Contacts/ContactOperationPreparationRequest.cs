/*
 * Pairs a contact synchronizer operation with its contact. The original contact and photo bytes
 * are optional and default to null.
 */
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Contacts;

public record ContactOperationPreparationRequest(
    ContactSynchronizerOperation Operation,
    AccountContact Contact,
    AccountContact OriginalContact = null,
    byte[] Photo = null);
