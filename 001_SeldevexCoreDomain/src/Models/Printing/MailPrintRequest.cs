namespace Seldevex.Core.Domain.Models.Printing;

/// <summary>
/// Print request carrying only the title; no other print options travel with it.
/// </summary>
public sealed record MailPrintRequest(string Title);
