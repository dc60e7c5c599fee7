/*
 * Async callback that takes a SyncSnapshotSecretRequest and returns the secret as a string.
 */
using System.Threading.Tasks;

namespace Seldevex.Core.Domain.Models.Accounts;

public delegate Task<string> SyncSnapshotSecretPrompt(SyncSnapshotSecretRequest request);
