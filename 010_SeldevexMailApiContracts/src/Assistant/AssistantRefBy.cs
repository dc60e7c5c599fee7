namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// Ways a reference can name its target. The values are sent as exact strings, so adding a value
/// needs support on both sides.
/// </summary>
public static class AssistantRefBy
{
    public const string Name = "name";
    public const string Relationship = "relationship";
    public const string Description = "description";
    public const string Pronoun = "pronoun";
    public const string Self = "self";
    public const string Set = "set";
    public const string Brand = "brand";
    public const string Domain = "domain";
    public const string Provider = "provider";
    public const string Address = "address";
    public const string Nickname = "nickname";
    public const string Purpose = "purpose";
    public const string Ordinal = "ordinal";
    public const string Current = "current";
    public const string All = "all";
    /// <summary>
    /// Camel-cased on the wire.
    /// </summary>
    public const string WellKnown = "wellKnown";
    public const string Point = "point";
    public const string Range = "range";
    public const string Duration = "duration";
    public const string Deadline = "deadline";
    public const string Recurrence = "recurrence";
    public const string Vague = "vague";
    public const string Dictated = "dictated";
    public const string Composed = "composed";
    public const string Screen = "screen";
}
