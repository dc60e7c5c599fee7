/*
 * Exposes the current registration snapshot, raises SnapshotChanged with each new snapshot, and
 * takes sync requests tagged with a reason.
 */
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.Core.Domain.Interfaces;

public interface IPushRelayRegistrationService
{
    PushRelayRegistrationSnapshot Snapshot { get; }

    event EventHandler<PushRelayRegistrationSnapshot> SnapshotChanged;

    void RequestSync(PushRelaySyncReason reason);
}
