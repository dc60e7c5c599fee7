/*
 * A class for semantic mail content; it declares no members here.
 */
namespace Seldevex.Core.Domain.Models.Intelligence;

public class SemanticMailContent
{
}
