namespace Seldevex.Core.Services;

public interface IMailCategoryService
{
}
