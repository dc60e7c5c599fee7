using Seldevex.Agent.Runtime.Brain;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// One entry the model noticed this turn that Seldevex couldn't otherwise classify,
/// handed back so Seldevex can thank the user and offer to remember it (after Sure).
/// A static mapping the code owns — never the model's hasty classification on the fly.
/// </summary>
public sealed record LearnedEntry(
    BrainEntryKind Kind,       // write | block | list_unsubscribe | account | family
    BrainSubject Subject,      // category — writes / family
    string Value,              // e.g. '*@stripe.com', an invoice address, '*payment*'
    BrainSource Source,        // model_noted
    string SaidAs,             // exactly what the user wrote
    bool ReplaceOthers = false // a move/correction replaces the account's other learned place (writes only)
);
