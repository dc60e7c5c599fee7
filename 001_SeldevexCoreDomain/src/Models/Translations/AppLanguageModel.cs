/*
 * Immutable record pairing an AppLanguage value with its display name and code.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Translations;

public record AppLanguageModel(AppLanguage Language, string DisplayName, string Code);
