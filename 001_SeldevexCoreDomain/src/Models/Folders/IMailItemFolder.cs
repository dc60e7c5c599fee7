/*
 * An interface for folders of mail items; it declares no members.
 */
namespace Seldevex.Core.Domain.Models.Folders;

public interface IMailItemFolder
{
}
