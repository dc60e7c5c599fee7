namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Isolation context that scopes an encrypted envelope to a user, a mailbox and a route.
/// </summary>
public sealed record ContentEnvelopeContext(Guid SeldevexUserId,
                                            Guid MailboxId,
                                            string Route);
