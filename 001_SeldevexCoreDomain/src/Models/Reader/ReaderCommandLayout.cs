using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Menus;

namespace Seldevex.Core.Domain.Models.Reader;

/// <summary>
/// Stores the reader toolbar as a comma-separated list of action names, where a leading '-' marks
/// an entry kept in the overflow menu instead of shown.
/// </summary>
public static class ReaderCommandLayout
{
    private const char HiddenPrefix = '-';
    private const char EntrySeparator = ',';

    /// <summary>
    /// Order here is the default toolbar order; entries passed false start out hidden.
    /// </summary>
    public static ReaderCommandLayoutEntry[] CreateDefault() =>
    [
        new(ReaderCommandAction.PopOut, true),
        new(ReaderCommandAction.EditorTheme, true),
        new(ReaderCommandAction.Reply, true),
        new(ReaderCommandAction.ReplyAll, true),
        new(ReaderCommandAction.Forward, true),
        new(ReaderCommandAction.Archive, true),
        new(ReaderCommandAction.Delete, true),
        new(ReaderCommandAction.Flag, true),
        new(ReaderCommandAction.ReadState, true),
        new(ReaderCommandAction.ReaderView, false),
        new(ReaderCommandAction.SaveAs, false),
        new(ReaderCommandAction.Print, false),
        new(ReaderCommandAction.ViewMessageSource, false),
        new(ReaderCommandAction.Junk, false),
        new(ReaderCommandAction.CreateTask, false),
        new(ReaderCommandAction.CreateEvent, false)
    ];

    /// <summary>
    /// Blank input yields the default layout. Unknown, undefined or repeated names are skipped, so
    /// "Reply,-Delete,Reply" keeps Reply visible and Delete hidden once.
    /// </summary>
    public static ReaderCommandLayoutEntry[] Parse(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return CreateDefault();

        var entries = new List<ReaderCommandLayoutEntry>();
        var actions = new HashSet<ReaderCommandAction>();

        foreach (var token in value.Split(EntrySeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var isVisible = token[0] != HiddenPrefix;
            var actionToken = isVisible ? token : token[1..];
            // Enum.TryParse also accepts numeric text such as "999", so IsDefined is needed to
            // reject values outside the enum.
            if (!Enum.TryParse(actionToken, out ReaderCommandAction action) ||
                !Enum.IsDefined(action) ||
                !actions.Add(action))
            {
                continue;
            }

            entries.Add(new(action, isVisible));
        }

        // Appends every default action not named in the saved text, keeping its default
        // visibility, so actions added later still appear after the saved ones.
        foreach (var entry in CreateDefault())
        {
            if (actions.Add(entry.Action)) entries.Add(entry);
        }

        return entries.ToArray();
    }

    /// <summary>
    /// Produces the format Parse reads back, e.g. "Reply,-Print".
    /// </summary>
    public static string Serialize(IEnumerable<ReaderCommandLayoutEntry> entries)
        => string.Join(EntrySeparator, entries.Select(entry => entry.IsVisible
            ? entry.Action.ToString()
            : $"{HiddenPrefix}{entry.Action}"));

    /// <summary>
    /// Hidden entries become secondary items; actions with no operation for this context are left
    /// out, so the list can be shorter than the entries.
    /// </summary>
    public static List<IMenuOperation> CreateMenuItems(
        IEnumerable<ReaderCommandLayoutEntry> entries,
        ReaderCommandContext context)
    {
        List<IMenuOperation> items = new();

        foreach (var entry in entries)
        {
            var menuItem = CreateMenuItem(entry.Action, !entry.IsVisible, context);
            if (menuItem != null) items.Add(menuItem);
        }

        return items;
    }

    private static IMenuOperation CreateMenuItem(
        ReaderCommandAction action,
        bool isSecondary,
        ReaderCommandContext context)
    {
        // These actions act on the reader itself and are created regardless of the message state.
        if (action is ReaderCommandAction.PopOut or
            ReaderCommandAction.EditorTheme or
            ReaderCommandAction.ReaderView)
        {
            return ReaderBuiltInMenuItem.Create(action, isSecondary);
        }

        // The true argument is passed for every mail item built here.
        var operation = GetOperation(action, context);
        return operation == MailOperation.None
            ? null
            : MailOperationMenuItem.Create(
                operation,
                true,
                isSecondary,
                MailOperationMenuPlacement.Menu);
    }

    private static MailOperation GetOperation(ReaderCommandAction action, ReaderCommandContext context)
    {
        // SaveAs and Print are resolved before the mail item check, so they can appear even when
        // HasMailItem is false.
        if (action == ReaderCommandAction.SaveAs)
        {
            return context.CanExportPdf ? MailOperation.SaveAs : MailOperation.SaveAsEml;
        }

        if (action == ReaderCommandAction.Print)
        {
            return context.CanPrint ? MailOperation.Print : MailOperation.None;
        }

        // All remaining actions need a message; without one they yield no menu item.
        if (!context.HasMailItem) return MailOperation.None;

        // Toggle actions show the opposite of the current state, e.g. a flagged message offers
        // ClearFlag.
        return action switch
        {
            ReaderCommandAction.Reply => context.IsDraft ? MailOperation.None : MailOperation.Reply,
            ReaderCommandAction.ReplyAll => context.IsDraft ? MailOperation.None : MailOperation.ReplyAll,
            ReaderCommandAction.Forward => context.IsDraft ? MailOperation.None : MailOperation.Forward,
            ReaderCommandAction.ViewMessageSource => context.HasMimeMessage
                ? MailOperation.ViewMessageSource
                : MailOperation.None,
            ReaderCommandAction.Archive => context.FolderType == SpecialFolderType.Archive
                ? MailOperation.UnArchive
                : MailOperation.Archive,
            ReaderCommandAction.Delete => MailOperation.SoftDelete,
            ReaderCommandAction.Flag => context.IsFlagged ? MailOperation.ClearFlag : MailOperation.SetFlag,
            ReaderCommandAction.ReadState => context.IsRead ? MailOperation.MarkAsUnread : MailOperation.MarkAsRead,
            ReaderCommandAction.Junk when context.FolderType == SpecialFolderType.Junk => MailOperation.MarkAsNotJunk,
            ReaderCommandAction.Junk when !context.IsDraft && context.FolderType != SpecialFolderType.Sent => MailOperation.MoveToJunk,
            ReaderCommandAction.CreateTask => context.IsDraft ? MailOperation.None : MailOperation.CreateTask,
            ReaderCommandAction.CreateEvent => context.IsDraft ? MailOperation.None : MailOperation.CreateEvent,
            _ => MailOperation.None
        };
    }
}
