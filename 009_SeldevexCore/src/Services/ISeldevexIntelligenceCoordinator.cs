using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Mail.AI.Abstractions;
using Seldevex.Services.Models.MailItem;

namespace Seldevex.Core.Services;

/// <summary>
/// Seldevex Intelligence's work on single mails.
/// </summary>
public interface ISeldevexIntelligenceCoordinator
{
    Task<SeldevexIntelligenceResult<string>> SummarizeAsync(SeldevexIntelligenceContext context, Guid requestId, CancellationToken cancellationToken);

    /// <summary>
    /// A null source language lets the service detect it.
    /// </summary>
    Task<SeldevexIntelligenceResult<MailTranslationResult>> TranslateAsync(SeldevexIntelligenceContext context, Guid requestId, string sourceLanguage, string targetLanguage, CancellationToken cancellationToken);

    /// <summary>
    /// Queues the mail for analysis; throws when the service refuses it.
    /// </summary>
    Task RequestProcessingAsync(SeldevexIntelligenceContext context, CancellationToken cancellationToken);
}

public sealed record SeldevexIntelligenceResult<T>(bool IsSuccess, T Value, string Error = null);
