namespace Seldevex.Core.Domain.Entities.Shared;

public class AccountTask
{
}
