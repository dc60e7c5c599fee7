/*
 * Extends the single-body synchronizer with a batch call that takes a list of body locators and
 * returns semantic content keyed by string.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Intelligence;

namespace Seldevex.Core.Domain.Interfaces;

public interface ISemanticMailBodyBatchSynchronizer : ISemanticMailBodySynchronizer
{
    Task<IReadOnlyDictionary<string, SemanticMailContent>> GetSemanticBodiesAsync(
        IReadOnlyList<MailBodyLocator> locators,
        CancellationToken cancellationToken = default);
}
