using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Ports;

namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// Keeps the Brain in step with a copy on the Seldevex Cloud server.
///
/// The server stores one encrypted blob and nothing else. Two devices editing at once are
/// reconciled with <see cref="BrainMerge"/>.
/// </summary>
public sealed class BrainSync : IAsyncDisposable
{
	/// <summary>
	/// A burst of edits—approving several memories, or a correction plus its fallout—uploads once,
	/// with the whole backlog in it.
	/// </summary>
	public static readonly TimeSpan UploadDebounce = TimeSpan.FromSeconds(5);

	/// <summary>
	/// These names are where the key and state are stored; renaming them leaves existing devices
	/// without sync on next start.
	/// </summary>
	public const string KeySecretName = "brain-sync-key";
	public const string StateSecretName = "brain-sync-state";

	/// <summary>
	/// How many times an upload is retried after a conflict before giving up.
	/// </summary>
	public const int MaxConflictRounds = 3;

	private readonly AgentBrain _brain;
	private readonly IAgentBrainStorage _storage;
	private readonly IBrainSyncTransport _transport;
	private readonly TimeProvider _time;

	/// <summary>
	/// The gate serialises every network round trip; _stateLock guards the fields only briefly and
	/// is never held across an await.
	/// </summary>
	private readonly SemaphoreSlim _gate = new(1, 1);
	private readonly object _stateLock = new();

	/// <summary>
	/// Sync counts as enabled only while both state and key are set.
	/// </summary>
	private SyncState? _state;
	private byte[]? _key;

	private CancellationTokenSource? _debounce;
	private bool _disposed;
	private long _edits;

	public BrainSync(AgentBrain brain, IAgentBrainStorage storage, IBrainSyncTransport transport, TimeProvider? time = null)
	{
		_brain = brain;
		_storage = storage;
		_transport = transport;
		_time = time ?? TimeProvider.System;

		// Load runs before subscribing, so a change cannot be seen against half-loaded state.
		Load();
		_brain.Changed += BrainChanged;
	}

	public event EventHandler? StatusChanged;

	public bool IsEnabled
	{
		get { lock (_stateLock) return _state != null && _key != null; }
	}

	public BrainSyncStatus Status
	{
		get
		{
			lock (_stateLock)
			{
				return new BrainSyncStatus(
					IsEnabled: _state != null && _key != null,
					LastKnownRevision: _state?.LastKnownRevision,
					LastSyncedUtc: _state?.LastSyncedUtc,
					Dirty: _state?.Dirty == true,
					Problem: _state?.Problem ?? BrainSyncProblem.None,
					HasPendingServerCopy: _state?.PendingServerBlob != null);
			}
		}
	}

	/// <summary>
	/// Turns sync on. An existing server copy is merged with what this device already knows;
	/// only an empty server gets this device's Brain.
	/// </summary>
	public async Task EnableAsync(string password, CancellationToken ct)
	{
		// The key is derived before taking the gate, so a slow Argon2 run does not hold up other
		// sync work.
		var parameters = BrainCrypto.CreateParameters();
		var key = await BrainCrypto.DeriveKeyAsync(password, parameters, ct).ConfigureAwait(false);

		await _gate.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			lock (_stateLock)
			{
				_key = key;
				// Dirty, so the merged Brain is written even when the server was empty and the
				// reconciliation below has nothing of its own to upload.
				_state = new SyncState { Parameters = parameters, Dirty = true };
				Save();
			}

			// The password is passed on so a server copy made with a different salt can still be
			// opened and merged.
			await ReconcileAsync(password, ct).ConfigureAwait(false);
		}
		finally
		{
			_gate.Release();
		}
	}

	/// <summary>
	/// A second device: the password that proves the user is meant to read and write this account.
	/// </summary>
	public async Task EnterPasswordAsync(string password, CancellationToken ct)
	{
		await _gate.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			if (!IsEnabled)
				return;

			await ReconcileAsync(password, ct).ConfigureAwait(false);
		}
		finally
		{
			_gate.Release();
		}
	}

	/// <summary>
	/// "Use this device's Brain as the server copy": replaces what the server holds with this
	/// device, deliberately and unconditionally.
	/// </summary>
	public async Task ReplaceServerCopyAsync(CancellationToken ct)
	{
		await _gate.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			if (!IsEnabled)
				return;

			SetProblem(BrainSyncProblem.None);
			// A null ifMatch writes whatever the server holds, with no conflict check.
			await UploadAsync(ifMatch: null, ct).ConfigureAwait(false);
		}
		finally
		{
			_gate.Release();
		}
	}

	/// <summary>
	/// Re-encrypts the Brain with a new password, and a new salt as well.
	/// </summary>
	public async Task ChangePasswordAsync(string newPassword, CancellationToken ct)
	{
		var parameters = BrainCrypto.CreateParameters();
		var key = await BrainCrypto.DeriveKeyAsync(newPassword, parameters, ct).ConfigureAwait(false);

		await _gate.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			if (!IsEnabled)
				return;

			lock (_stateLock)
			{
				_key = key;
				// Other devices still hold the old parameters, so the new blob fails their SameAs
				// check and they report WrongPassword until given the new password.
				_state!.Parameters = parameters;
				_state.Dirty = true;
				_state.Problem = BrainSyncProblem.None;
				Save();
			}

			await UploadWithRetryAsync(ct).ConfigureAwait(false);
		}
		finally
		{
			_gate.Release();
		}
	}

	public async Task DisableAsync(bool deleteServerCopy, CancellationToken ct)
	{
		await _gate.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			CancelDebounce();

			if (deleteServerCopy)
			{
				try
				{
					await _transport.DeleteAsync(ct).ConfigureAwait(false);
				}
				catch (Exception ex) when (ex is not OperationCanceledException)
				{
					SetProblem(BrainSyncProblem.Offline);
					// The state is kept when deletion fails, so sync stays enabled and the caller
					// sees the error.
					throw;
				}
			}

			// The local Brain stays; only the sync state goes.
			lock (_stateLock)
			{
				_key = null;
				_state = null;
				_storage.DeleteSecret(KeySecretName);
				_storage.DeleteSecret(StateSecretName);
			}

			Notify();
		}
		finally
		{
			_gate.Release();
		}
	}

	/// <summary>
	/// Compares the server revision with the last known one, merges a newer server copy and
	/// uploads pending changes.
	/// </summary>
	public async Task CheckAsync(CancellationToken ct)
	{
		// This is a cheap check before waiting. It is repeated inside the gate because
		// DisableAsync may have run meanwhile.
		if (!IsEnabled)
			return;

		await _gate.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			// A stored WrongPassword blocks checks until EnterPasswordAsync succeeds.
			if (!IsEnabled || Status.Problem == BrainSyncProblem.WrongPassword)
				return;

			string? remote;
			try
			{
				remote = await _transport.GetRevisionAsync(ct).ConfigureAwait(false);
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				SetProblem(BrainSyncProblem.Offline);
				return;
			}

			var known = Status.LastKnownRevision;

			// Conflict is not an error and not rare: two desktops is the ordinary case.
			if (remote != null && remote != known)
			{
				if (!await DownloadAndMergeAsync(password: null, ct).ConfigureAwait(false))
					return;
			}
			else if (remote == null && known != null)
			{
				// The server copy was deleted somewhere else. Re-upload.
				lock (_stateLock) { _state!.LastKnownRevision = null; _state.Dirty = true; Save(); }
			}

			if (Status.Dirty)
				await UploadWithRetryAsync(ct).ConfigureAwait(false);
			else
				SetProblem(BrainSyncProblem.None);
		}
		finally
		{
			_gate.Release();
		}
	}

	/// <summary>
	/// Uploads any pending changes and waits for the result, so edits are not lost to the
	/// debounce delay.
	/// </summary>
	public async Task FlushAsync(CancellationToken ct)
	{
		CancelDebounce();

		// Dirty is read without the gate, so a change arriving after this line waits for the next
		// upload.
		if (!IsEnabled || !Status.Dirty)
			return;

		await _gate.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			if (!IsEnabled)
				return;

			await UploadWithRetryAsync(ct).ConfigureAwait(false);
		}
		finally
		{
			_gate.Release();
		}
	}

	public async ValueTask DisposeAsync()
	{
		if (_disposed)
			return;

		_disposed = true;
		_brain.Changed -= BrainChanged;
		CancelDebounce();

		await Task.CompletedTask.ConfigureAwait(false);
	}

	private void BrainChanged(object? sender, EventArgs e)
	{
		if (_disposed || !IsEnabled)
			return;

		lock (_stateLock)
		{
			if (_state == null)
				return;

			_state.Dirty = true;
			_edits++;
			Save();
		}

		Notify();
		ScheduleUpload();
	}

	private void ScheduleUpload()
	{
		CancellationTokenSource cts;
		lock (_stateLock)
		{
			// Each change restarts the window. For example, edits at 0 s and 3 s give one upload
			// at about 8 s.
			_debounce?.Cancel();
			_debounce?.Dispose();
			_debounce = cts = new CancellationTokenSource();
		}

		_ = DebouncedUploadAsync(cts);
	}

	private async Task DebouncedUploadAsync(CancellationTokenSource cts)
	{
		try
		{
			// _time lets a test drive the delay.
			await Task.Delay(UploadDebounce, _time, cts.Token).ConfigureAwait(false);

			// A later change cancels this token, so a superseded upload stops waiting for the
			// gate.
			await _gate.WaitAsync(cts.Token).ConfigureAwait(false);
			try
			{
				// The state may have changed during the delay.
				if (IsEnabled && Status.Dirty && Status.Problem != BrainSyncProblem.WrongPassword)
					await UploadWithRetryAsync(cts.Token).ConfigureAwait(false);
			}
			finally
			{
				_gate.Release();
			}
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception)
		{
			// Fire-and-forget; the next CheckAsync or FlushAsync will try again and report it.
			SetProblem(BrainSyncProblem.Offline);
		}
	}

	private void CancelDebounce()
	{
		lock (_stateLock)
		{
			_debounce?.Cancel();
			_debounce?.Dispose();
			_debounce = null;
		}
	}

	private async Task ReconcileAsync(string? password, CancellationToken ct)
	{
		string? remote;
		try
		{
			remote = await _transport.GetRevisionAsync(ct).ConfigureAwait(false);
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			SetProblem(BrainSyncProblem.Offline);
			return;
		}

		if (remote == null)
		{
			// Empty server: this device's Brain wins outright. If_match "0" only matches a row that
			// does not exist, so this cannot clobber a copy that appeared just now.
			try
			{
				await UploadAsync(ifMatch: "0", ct).ConfigureAwait(false);
				return;
			}
			catch (BrainSyncConflictException)
			{
				// A copy appeared meanwhile; it is merged below.
			}
		}

		if (!await DownloadAndMergeAsync(password, ct).ConfigureAwait(false))
			return;

		await UploadWithRetryAsync(ct).ConfigureAwait(false);
	}

	/// <summary>
	/// Downloads, merges, and applies. Returns whether a merged Brain now exists, i.e. whether the
	/// caller should write it back.
	/// </summary>
	private async Task<bool> DownloadAndMergeAsync(string? password, CancellationToken ct)
	{
		BrainBlob? blob;
		try
		{
			blob = await _transport.DownloadAsync(ct).ConfigureAwait(false);
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			SetProblem(BrainSyncProblem.Offline);
			return false;
		}

		if (blob == null)
		{
			// The copy vanished between the revision check and the download. That counts as a
			// deletion, so the merged Brain is uploaded as new.
			lock (_stateLock) { _state!.LastKnownRevision = null; _state.Dirty = true; Save(); }
			return true;
		}

		BrainDocument remoteDoc;
		byte[] key;
		BrainKeyParameters remoteParameters;
		try
		{
			var header = BrainCrypto.ReadHeader(blob.Bytes);
			remoteParameters = header.Parameters;

			lock (_stateLock)
				key = _state!.Parameters.SameAs(header.Parameters) ? _key! : null!;

			if (key == null)
			{
				if (password == null)
				{
					// The server holds a Brain made with a different password and this device has
					// not been told one. Never merge across that line.
					SetProblem(BrainSyncProblem.WrongPassword);
					return false;
				}

				key = await BrainCrypto.DeriveKeyAsync(password, header.Parameters, ct).ConfigureAwait(false);
			}

			remoteDoc = BrainCrypto.DecryptBlob(blob.Bytes, key);
		}
		catch (BrainKeyMismatchException)
		{
			SetProblem(BrainSyncProblem.WrongPassword);
			return false;
		}
		catch (BrainBlobInvalidException)
		{
			SetProblem(BrainSyncProblem.InvalidServerCopy);
			return false;
		}

		var localDoc = _brain.Export();
		var merged = BrainMerge.Merge(localDoc, remoteDoc, _time.GetUtcNow());

		// Both comparisons are against the merge. Only a changed local side is imported, and only
		// a server behind the merge needs an upload.
		var localChanged = !DocumentsEqual(localDoc, merged);
		var remoteBehind = !DocumentsEqual(remoteDoc, merged);

		if (localChanged)
			await _brain.ImportAsync(merged, ct).ConfigureAwait(false);

		lock (_stateLock)
		{
			// The key and parameters that opened the server copy become this device's, so its
			// uploads open on every device that knows the password.
			_key = key;
			_state!.Parameters = remoteParameters;
			// The downloaded revision becomes the base for the next conditional write.
			_state.LastKnownRevision = blob.Revision;
			_state.Dirty = remoteBehind;
			_state.Problem = BrainSyncProblem.None;
			Save();
		}

		Notify();
		return true;
	}

	private async Task UploadWithRetryAsync(CancellationToken ct)
	{
		// After three conflicting rounds this gives up with Dirty still set, so a later check or
		// flush retries.
		for (var round = 0; round < MaxConflictRounds; round++)
		{
			string ifMatch;
			lock (_stateLock)
				ifMatch = _state?.LastKnownRevision ?? "0";

			try
			{
				await UploadAsync(ifMatch, ct).ConfigureAwait(false);
				return;
			}
			catch (BrainSyncConflictException)
			{
				// Someone else wrote between the check and the write. Merge what they wrote in and
				// try again; never prefer one side over the other.
				if (!await DownloadAndMergeAsync(password: null, ct).ConfigureAwait(false))
					return;

				// The merge matched the server, so there is nothing left to write.
				if (!Status.Dirty)
					return;
			}
		}
	}

	private async Task UploadAsync(string? ifMatch, CancellationToken ct)
	{
		byte[] blob;
		byte[] key;
		BrainKeyParameters parameters;
		long edits;

		lock (_stateLock)
		{
			key = _key!;
			parameters = _state!.Parameters;
			edits = _edits;
		}

		try
		{
			// This exports at upload time, so the blob holds every change made up to now.
			blob = new BrainCrypto(parameters).Encrypt(_brain.Export(), key);
		}
		catch (BrainBlobTooLargeException)
		{
			// The Brain is past the stored-blob limit. Local Brain is unaffected.
			SetProblem(BrainSyncProblem.TooLarge);
			return;
		}

		string revision;
		try
		{
			revision = await _transport.UploadAsync(blob, ifMatch, ct).ConfigureAwait(false);
		}
		catch (BrainSyncConflictException)
		{
			// Conflicts go back to UploadWithRetryAsync to be merged. Every other failure is
			// reported as Offline and swallowed.
			throw;
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			SetProblem(BrainSyncProblem.Offline);
			return;
		}

		lock (_stateLock)
		{
			if (_state == null)
				return;

			_state.LastKnownRevision = revision;
			_state.LastSyncedUtc = _time.GetUtcNow();
			_state.Dirty = _edits != edits;
			_state.Problem = BrainSyncProblem.None;
			Save();
		}

		Notify();
	}

	/// <summary>
	/// Entries are matched by Id with ordinal comparison, in any order. Only ChangedAt, DeletedAt
	/// and Value are compared. Duplicate Ids in a make ToDictionary throw.
	/// </summary>
	private static bool DocumentsEqual(BrainDocument a, BrainDocument b)
	{
		if (a.Entries.Count != b.Entries.Count)
			return false;

		var others = a.Entries.ToDictionary(e => e.Id, StringComparer.Ordinal);
		foreach (var entry in b.Entries)
		{
			if (!others.TryGetValue(entry.Id, out var match))
				return false;

			if (match.ChangedAt != entry.ChangedAt || match.DeletedAt != entry.DeletedAt || match.Value != entry.Value)
				return false;
		}

		return true;
	}

	/// <summary>
	/// This does nothing while sync is off.
	/// </summary>
	private void SetProblem(BrainSyncProblem problem)
	{
		lock (_stateLock)
		{
			if (_state == null)
				return;

			_state.Problem = problem;
			Save();
		}

		Notify();
	}

	private void Notify() => StatusChanged?.Invoke(this, EventArgs.Empty);

	private void Load()
	{
		try
		{
			var state = _storage.ReadSecret(StateSecretName);
			var key = _storage.ReadSecret(KeySecretName);

			// A missing state or a key not exactly 32 bytes leaves sync off.
			if (state == null || key == null || key.Length != 32)
				return;

			_state = JsonSerializer.Deserialize(state, BrainSyncJsonContext.Default.SyncState);
			_key = _state == null ? null : key;

			// A wrong-password state stays until fixed.
			if (_state != null && _state.Problem != BrainSyncProblem.WrongPassword)
				_state.Problem = BrainSyncProblem.None;
		}
		catch (Exception)
		{
			// Unreadable sync state removes sync, not the Brain.
			_state = null;
			_key = null;
		}
	}

	private void Save()
	{
		// Nothing is written unless both state and key are present.
		if (_state == null || _key == null)
			return;

		_storage.WriteSecret(KeySecretName, _key);
		_storage.WriteSecret(
			StateSecretName,
			JsonSerializer.SerializeToUtf8Bytes(_state, BrainSyncJsonContext.Default.SyncState));
	}

	public sealed class SyncState
	{
		public BrainKeyParameters Parameters { get; set; } =
			new(65536, 3, 4, new byte[16]);

		public string? LastKnownRevision { get; set; }
		public DateTimeOffset? LastSyncedUtc { get; set; }
		public bool Dirty { get; set; }
		public BrainSyncProblem Problem { get; set; }

		/// <summary>
		/// A server copy kept aside rather than obeyed.
		/// </summary>
		public string? PendingServerBlob { get; set; }
	}
}
