using System.Text.Json.Serialization;
using Seldevex.Agent.Runtime.Plan;

namespace Seldevex.Agent.Runtime.Brain;

public sealed class BrainEntry
{
    public string Id { get; set; } = "";
    public BrainEntryKind Kind { get; set; }
    public BrainSubject Subject { get; set; } = new();
    public string Value { get; set; } = "";
    public BrainSource Source { get; set; }
    public List<string> SaidAs { get; set; } = new();
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset ChangedAt { get; set; }
    public DateTimeOffset? DeletedAt { get; set; }
    public string DeviceId { get; set; } = "";

    [JsonIgnore]
    public bool IsLive => DeletedAt is null;

    /// <summary>
    /// Group members are kept in Value as a semicolon-separated list; empty parts are dropped, so
    /// "a;;b" yields two members.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<string> Members =>
        Kind == BrainEntryKind.Group
            ? Value.Split(';', StringSplitOptions.RemoveEmptyEntries)
            : Array.Empty<string>();

    /// <summary>
    /// Deep copy: Subject and SaidAs are new objects, so changes to the clone do not reach this
    /// entry.
    /// </summary>
    public BrainEntry Clone() => new()
    {
        Id = Id,
        Kind = Kind,
        Subject = Subject.Clone(),
        Value = Value,
        Source = Source,
        SaidAs = SaidAs.ToList(),
        CreatedAt = CreatedAt,
        ChangedAt = ChangedAt,
        DeletedAt = DeletedAt,
        DeviceId = DeviceId,
    };
}

public sealed class BrainSubject
{
    public BrainSubjectType Type { get; set; }
    public string? Address { get; set; }
    public string? Name { get; set; }
    public Guid? AccountId { get; set; }
    public Guid? ContainerId { get; set; }
    public string? ItemKind { get; set; }
    public string? Text { get; set; }

    public BrainSubject Clone() => new()
    {
        Type = Type,
        Address = Address,
        Name = Name,
        AccountId = AccountId,
        ContainerId = ContainerId,
        ItemKind = ItemKind,
        Text = Text,
    };

    /// <summary>
    /// Identity used to match subjects. Contact and Org addresses are lowercased so differences in
    /// case compare equal, while Words and Concept text is used exactly as given.
    /// </summary>
    public string Key => Type switch
    {
        BrainSubjectType.Contact => "contact:" + (Address ?? "").ToLowerInvariant(),
        BrainSubjectType.Account => "account:" + AccountId,
        BrainSubjectType.Container => $"container:{ItemKind}:{AccountId}:{ContainerId}",
        BrainSubjectType.Org => "org:" + (Address ?? "").ToLowerInvariant(),
        BrainSubjectType.Words => "words:" + ItemKind + ":" + Text,
        BrainSubjectType.Self => "self",
        BrainSubjectType.Concept => "concept:" + Text,
        _ => Type.ToString()
    };

    public static BrainSubject Contact(string address, string name) => new()
    {
        Type = BrainSubjectType.Contact,
        Address = address,
        Name = name,
    };

    public static BrainSubject Contact(string address) => Contact(address, null!);

    public static BrainSubject Account(Guid id, string name) => new()
    {
        Type = BrainSubjectType.Account,
        AccountId = id,
        Name = name,
    };

    public static BrainSubject Account(Guid id) => Account(id, null!);

    public static BrainSubject Container(ItemKind kind, Guid accountId, Guid id, string name) => new()
    {
        Type = BrainSubjectType.Container,
        ItemKind = kind.ToString(),
        AccountId = accountId,
        ContainerId = id,
        Name = name,
    };

    public static BrainSubject Org(string addressOrDomain, string name) => new()
    {
        Type = BrainSubjectType.Org,
        Address = addressOrDomain,
        Name = name,
    };

    public static BrainSubject Words(string folded, ItemKind? kind) => new()
    {
        Type = BrainSubjectType.Words,
        Text = folded,
        ItemKind = kind?.ToString(),
    };

    public static BrainSubject Words(string folded) => Words(folded, null);

    public static BrainSubject Self() => new() { Type = BrainSubjectType.Self };

    public static BrainSubject Concept(string concept) => new()
    {
        Type = BrainSubjectType.Concept,
        Text = concept,
    };

    /// <summary>
    /// Returns null when a required field is missing or ItemKind does not parse back to the enum;
    /// Words, Self and Concept never map to an item.
    /// </summary>
    public ItemRef? ToItemRef() => Type switch
    {
        BrainSubjectType.Contact when Address is not null => ItemRef.Contact(Address),
        BrainSubjectType.Account when AccountId is { } id => ItemRef.Account(id),
        BrainSubjectType.Container when ContainerId is { } id && Enum.TryParse<ItemKind>(ItemKind, out var kind)
            => new ItemRef(kind, AccountId, id.ToString()),
        BrainSubjectType.Org when Address is not null => ItemRef.Sender(Address),
        _ => null
    };
}

public sealed class BrainDocument
{
    public const int CurrentVersion = 1;

    /// <summary>
    /// Version of the document schema, separate from the blob format version in the encrypted
    /// header.
    /// </summary>
    public int V { get; set; } = CurrentVersion;
    public string DeviceId { get; set; } = "";
    public List<BrainEntry> Entries { get; set; } = new();
}
