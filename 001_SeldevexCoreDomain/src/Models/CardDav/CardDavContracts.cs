/*
 * Carries CardDAV data between layers and holds no logic of its own. Connection settings describe
 * where to connect and how to authenticate. A discovery result describes what was found there,
 * including the address books and their capability flags. A sync page holds a batch of resource
 * changes, a next sync token and a truncation flag. Write results report the href and ETag of a
 * stored card.
 */
using System;
using System.Collections.Generic;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Models.Connectivity;
using Seldevex.Core.Domain.Models.Synchronization;

namespace Seldevex.Core.Domain.Models.CardDav;

public sealed class CardDavConnectionSettings
{
    public Uri ServiceUri { get; init; }
    public string AccountAddress { get; init; }
    public DavAuthenticationProfile Authentication { get; init; }
}

public sealed class CardDavDiscoveryResult
{
    public Uri ContextUri { get; init; }
    public Uri PrincipalUri { get; init; }
    public Uri AddressBookHomeUri { get; init; }
    public bool SupportsAddressBookCreation { get; init; }
    /// <summary>
    /// Defaults to an empty array, so an object built without AddressBooks yields an empty list,
    /// not null.
    /// </summary>
    public IReadOnlyList<CardDavAddressBook> AddressBooks { get; init; } = Array.Empty<CardDavAddressBook>();
}

public sealed class CardDavAddressBook
{
    public string ExactHref { get; init; }
    public string DisplayName { get; init; }
    public string SyncToken { get; init; }
    public string CollectionTag { get; init; }
    public bool IsReadOnly { get; init; }
    public bool SupportsSyncCollection { get; init; }
    public bool SupportsMultiget { get; init; }
    public bool SupportsVCard4 { get; init; }
}

public sealed class CardDavSyncPage
{
    public string NextSyncToken { get; init; }
    public bool IsTruncated { get; init; }
    public IReadOnlyList<CardDavResourceChange> Changes { get; init; } = Array.Empty<CardDavResourceChange>();
}

public sealed class CardDavResourceChange
{
    public string ExactHref { get; init; }
    public string ETag { get; init; }
    public string VCard { get; init; }
    public bool IsDeleted { get; init; }
}

public sealed class CardDavWriteResult
{
    public string ExactHref { get; init; }
    public string ETag { get; init; }
}

/// <summary>
/// As a positional record, two bindings are equal when both the address book and the state compare
/// equal.
/// </summary>
public sealed record CardDavBookBinding(ContactAddressBook AddressBook, CardDavAddressBookState State);
