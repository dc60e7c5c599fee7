namespace Seldevex.Core.Domain.Enums;

public enum SeldevexApplicationMode
{
}
