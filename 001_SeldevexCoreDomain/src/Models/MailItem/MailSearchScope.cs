namespace Seldevex.Core.Domain.Models.MailItem;

/// <summary>
/// Defines where a saved mail search looks from its source folder or collapsed account entry.
/// </summary>
public enum MailSearchScope
{
    /// <summary>
    /// CurrentFolder is zero: the narrowest scope and the default value.
    /// </summary>
    CurrentFolder,
    Subfolders,
    AllFolders
}
