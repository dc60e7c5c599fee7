/*
 * Pairs a reader command action with whether it is visible.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Reader;

public sealed record ReaderCommandLayoutEntry(ReaderCommandAction Action, bool IsVisible);
