namespace Seldevex.Core.Domain.Entities.Shared;

public class ContactEmailAddress
{
    public Guid Id { get; set; }
    public Guid ContactId { get; set; }
    public string Address { get; set; }
    public string NormalizedAddress { get; set; }
    public bool IsPrimary { get; set; }

    /// <summary>
    /// The form addresses are compared in: trimmed and lower case.
    /// </summary>
    public static string Normalize(string address) => address?.Trim().ToLowerInvariant() ?? string.Empty;
}
