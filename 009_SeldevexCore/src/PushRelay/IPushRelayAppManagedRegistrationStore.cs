/*
 * Declares per-account storage of app-managed push relay registration records: load, save, mark
 * renewal due, forget.
 */
using System;

namespace Seldevex.Core.PushRelay;

public interface IPushRelayAppManagedRegistrationStore
{
    AppManagedRegistrationRecord? Load(Guid accountId);

    void Save(Guid accountId, AppManagedRegistrationRecord record);

    void MarkRenewalDue(Guid accountId);

    void Forget(Guid accountId);
}
