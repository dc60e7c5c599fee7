using System;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Requests.Folder;

/// <summary>
/// A folder action the user took, before it is turned into requests for the folder's account.
/// </summary>
public sealed record FolderOperationPreperationRequest(FolderOperation Action, MailItemFolder Folder, string NewFolderName = null);

public sealed class DeleteFolderRequest : RequestBase
{
    public DeleteFolderRequest(MailItemFolder folder) => Folder = folder;

    public MailItemFolder Folder { get; }
}

/// <summary>
/// Creates a top-level folder; the folder carries only its account.
/// </summary>
public sealed class CreateRootFolderRequest : RequestBase
{
    public CreateRootFolderRequest(MailItemFolder folder, string newFolderName)
    {
        Folder = folder;
        NewFolderName = newFolderName;
    }

    public MailItemFolder Folder { get; }
    public string NewFolderName { get; }
}

public sealed class CreateSubFolderRequest : RequestBase
{
    public CreateSubFolderRequest(MailItemFolder parentFolder, string newFolderName)
    {
        Folder = parentFolder;
        NewFolderName = newFolderName;
    }

    public MailItemFolder Folder { get; }
    public string NewFolderName { get; }
}
