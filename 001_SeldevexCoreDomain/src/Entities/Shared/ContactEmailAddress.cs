namespace Seldevex.Core.Domain.Entities.Shared;

public class ContactEmailAddress
{
    public Guid Id { get; set; }
    public Guid ContactId { get; set; }
    public string Address { get; set; }
    public string NormalizedAddress { get; set; }
    public bool IsPrimary { get; set; }

    /// <summary>
    /// Trimmed and lower-cased, the form lookups compare.
    /// </summary>
    public static string Normalize(string address) => (address ?? string.Empty).Trim().ToLowerInvariant();
}
