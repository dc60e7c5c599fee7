/*
 * Declares a memberless marker attribute allowed once per class, not inherited.
 */
namespace Seldevex.Core.SourceGeneration.Translator;

[System.AttributeUsage(System.AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public class TranslatorGenAttribute : System.Attribute
{
}
