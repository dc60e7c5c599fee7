using System;
using System.Text.Json;
using System.Collections.Generic;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// One PushRelay-reachable mailbox account as seen by the app.
/// </summary>
public sealed record PushRelayMailbox(
	Guid Id,
	Guid MailboxId,
	string Provider,
	string Identity,
	string ClientAccountId,
	string Status,
	string StatusDetail,
	PushRelayMonitoring Monitoring,
	PushRelayHints Hints,
	DateTimeOffset? LastChangeAt,
	DateTimeOffset? LastPushAt,
	string LastError,
	DateTimeOffset CreatedAt,
	DateTimeOffset? RegistrationExpiresAt,
	bool Muted,
	List<string> ObsoleteExternalIds = null);

/// <summary>
/// Wrapper record for a list of mailboxes; Items can be null, since the record itself does nothing
/// to prevent it.
/// </summary>
public sealed record PushRelayMailboxList(List<PushRelayMailbox> Items);

/// <summary>
/// Reply to a resync request, pairing its status string with the monitoring state.
/// </summary>
public sealed record PushRelayResyncResponse(string Status, PushRelayMonitoring Monitoring);

/// <summary>
/// Minimum app version strings per platform, stored as raw strings with no parsing or comparison
/// here.
/// </summary>
public sealed record PushRelayMinAppVersion(string Ios, string Android, string Macos);
