namespace Seldevex.Core.Domain.Enums;

public enum SpecialFolderType
{
    Archive,
    Junk,
    Sent,
}
