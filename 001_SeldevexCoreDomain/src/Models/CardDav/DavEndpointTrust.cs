using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.CardDav;

/// <summary>
/// Names the account and protocol whose stored certificate trust a DAV request may use.
/// </summary>
public sealed class DavEndpointTrust
{
    public Guid AccountId { get; init; }
    public MailServerProtocol Protocol { get; init; }
}
