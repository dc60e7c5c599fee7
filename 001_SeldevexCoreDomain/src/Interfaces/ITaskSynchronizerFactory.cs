/*
 * Asynchronously resolves the task synchronizer for a given account id.
 */
using System;
using System.Threading.Tasks;

namespace Seldevex.Core.Domain.Interfaces;

public interface ITaskSynchronizerFactory
{
    Task<ITaskSynchronizer> GetSynchronizerAsync(Guid accountId);
}
