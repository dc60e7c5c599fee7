/*
 * A class for image information; it declares no members here.
 */
namespace Seldevex.Core.Domain.Models.Reader;

public class ImageInfo
{
}
