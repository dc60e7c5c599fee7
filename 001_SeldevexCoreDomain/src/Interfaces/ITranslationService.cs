/*
 * Manages the app language: it initializes a chosen language, optionally ignoring the
 * current-language check, lists available languages and exposes the current one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Translations;

namespace Seldevex.Core.Domain.Interfaces;

public interface ITranslationService : IInitializeAsync
{
    Task InitializeLanguageAsync(AppLanguage language, bool ignoreCurrentLanguageCheck = false);

    List<AppLanguageModel> GetAvailableLanguages();

    AppLanguageModel CurrentLanguageModel { get; }
}
