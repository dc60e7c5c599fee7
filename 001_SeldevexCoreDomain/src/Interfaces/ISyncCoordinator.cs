using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Synchronization;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Sole distribution point for every sync trigger in Seldevex: silent push, timer (foreground
/// frame pump, background range nodes, BackgroundTask), relay StoreReady and process start.
/// It deduplicates, applies the notification / idle-reconnect presence gate and emits one
/// <see cref="CatchUpRequested"/> per trigger, which the app shell bridges to the AppModel.
/// </summary>
public interface ISyncCoordinator : IRelayHealth, IAsyncDisposable
{
    /// <summary>
    /// Machine-local snapshot combining push channel state, relay health and wake scheduling.
    /// Never synchronized — intended for settings UI and diagnostics.
    /// </summary>
    SyncCoordinationSnapshot Snapshot { get; }

    /// <summary>
    /// Subscribes to every push transport, the network-restored trigger and the presence state
    /// provider, then emits an initial process-start catch-up.
    /// </summary>
    Task InitializeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// True when an interval wake should run the account's mail synchronizer — i.e. no
    /// successful completed sync exists inside the current interval window, so a push-boundary
    /// timer doesn't re-dial a provider push still warms. Quota-bound accounts use the quota
    /// task pull instead. For profile catch-up wakes.
    /// </summary>
    bool ShouldRunTimerSync(Guid accountId);

    /// <summary>
    /// This is the window ShouldRunTimerSync checks: a completed successful sync inside it makes an
    /// interval wake skip the mail synchronizer. For example, with a 15-minute interval and a
    /// success reported 10 minutes ago, the wake skips; at 16 minutes it runs.
    /// </summary>
    TimeSpan MailSyncInterval { get; }
    /// <summary>
    /// This is the calendar counterpart of MailSyncInterval, kept separate so calendar timing can
    /// differ from mail timing.
    /// </summary>
    TimeSpan CalendarSyncInterval { get; }
    /// <summary>
    /// This is the shared clock for quota-bound accounts. TryBeginQuotaTaskPullAsync refuses a pull
    /// until the window has elapsed, and GetNextQuotaTaskPullUtcAsync reports when it ends for the
    /// settings countdown. With a one-hour window and a pull at time T, the next pull may start
    /// from T plus one hour.
    /// </summary>
    TimeSpan QuotaWindow { get; }

    /// <summary>
    /// True when the account's tasks + calendar are quota-bound (no streaming) — they sync on
    /// the shared quota-window clock with mail pull skipped.
    /// </summary>
    bool IsQuotaBound(MailAccount account, SeldevexApplicationMode mode);

    /// <summary>
    /// Begins a quota-window task pull now, unless one is already running or the window hasn't
    /// elapsed. Returns false when the pull shouldn't run. Pull-skip only applies to the live
    /// mail account — the selected BIMI account, always synced for sender avatars, keeps its
    /// full synchronization.
    /// </summary>
    Task<bool> TryBeginQuotaTaskPullAsync(MailAccount account);

    /// <summary>
    /// Next moment the account's quota task pull may run, for the QuotaWindow settings
    /// countdown; null when it should run (or is running) now. Settings UI only — the sole
    /// quota-clock reader besides TryBeginQuotaTaskPullAsync, kept separate so a UI tick can't
    /// arm a latch that blocks the background task from its own pull.
    /// </summary>
    Task<System.DateTimeOffset?> GetNextQuotaTaskPullUtcAsync(MailAccount account);

    /// <summary>
    /// Records a wake's mail-sync outcome from the single shared timer-cycle path (one per process,
    /// so every wake, silent push and WebSocket update funnels here without cancelling the
    /// others). Updates the account's successful-sync record; a success
    /// (including skip-already-running, which implies a recent cycle) advances the floor so a
    /// later wakeup doesn't re-dial the still-warm push, while a failure leaves it for the
    /// next.
    /// </summary>
    void ReportTimerMailSyncCompleted(Guid accountId, bool succeeded, DateTimeOffset completedUtc);

    /// <summary>
    /// Relay state changed: connecting at startup, StoreReady no longer matches the
    /// account selection, or the process is returning to the foreground. Handed to the
    /// attached recovery host in <see cref="RelayRetryPolicy.RetryDelays"/> order.
    /// </summary>
    void RequestRelayRetry(RelayRetryTrigger trigger);

    /// <summary>
    /// Fired once per distinctly triggered catch-up. The app shell bridges this to the AppModel
    /// (foreground pump, warm user snapshot) and the background entry points (silent push,
    /// presence flush, BackgroundTask profile run) start the sync manager directly.
    /// </summary>
    event EventHandler<SyncCatchUpReason> CatchUpRequested;

}
