using System;
using Foundation;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Interfaces;
namespace Seldevex.Platform.Apple.Services;
/// <summary>
/// Identifies one quick folder by account, folder and title.
/// </summary>
public sealed record AppleQuickFolderEntry(Guid AccountId, Guid FolderId, string Title);
