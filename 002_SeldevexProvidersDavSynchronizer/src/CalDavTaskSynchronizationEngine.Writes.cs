using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.Serialization;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Synchronizers.CalDav;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

public sealed partial class CalDavTaskSynchronizationEngine : ICalDavTaskSynchronizationEngine
{
    /// <summary>
    /// The iCalendar property names each field of a partial write stands for.
    /// </summary>
    private static readonly (CalDavTodoFields Field, string[] Properties)[] FieldProperties =
    [
        (CalDavTodoFields.Title, ["SUMMARY"]),
        (CalDavTodoFields.Notes, ["DESCRIPTION"]),
        (CalDavTodoFields.DueDate, ["DUE"]),
        (CalDavTodoFields.Completed, ["STATUS", "COMPLETED", "PERCENT-COMPLETE"]),
        (CalDavTodoFields.Priority, ["PRIORITY"]),
        (CalDavTodoFields.Categories, ["CATEGORIES"]),
        (CalDavTodoFields.StartDate, ["DTSTART"]),
        (CalDavTodoFields.Recurrence, ["RRULE"]),
    ];

    /// <summary>
    /// Writes one VTODO resource. With <paramref name="existing"/> the write replaces that resource
    /// conditionally on its ETag; without it the resource is created under the list and never replaces
    /// one already there. <paramref name="sourceIcs"/> is the server copy the content's fields are laid
    /// over, so properties Seldevex does not edit survive; without it the VTODO is built from the content
    /// alone. The written resource is read back so the caller keeps what the server holds.
    /// </summary>
    private async Task<WrittenResource> WriteTodoAsync(
        CalDavConnectionSettings settings,
        AccountTaskList list,
        CalDavTodoContent content,
        CalDavResourceSnapshot existing,
        string sourceIcs,
        CancellationToken cancellationToken)
    {
        var now = DateTime.UtcNow;
        var icsContent = MergeTodo(sourceIcs, content, now) ?? TaskIcsBuilder.BuildTodo(content, now);
        var calendar = new CalDavCalendar { RemoteCalendarId = list.RemoteId };
        var href = existing?.ExactHref;
        if (string.IsNullOrWhiteSpace(href))
            href = BuildResourceHref(list.RemoteId, content.Uid);

        var result = await _client.UpsertCalendarEventAsync(settings, calendar, new CalDavWriteRequest
        {
            RemoteEventId = content.Uid,
            ExactHref = href,
            ETag = existing is null ? string.Empty : existing.ETag,
            IcsContent = icsContent,
            CreateOnly = existing is null
        }, cancellationToken).ConfigureAwait(false);

        var writtenHref = string.IsNullOrWhiteSpace(result.ExactHref) ? href : result.ExactHref;
        var readBack = await _client.GetEventResourceAsync(settings, writtenHref, cancellationToken).ConfigureAwait(false);
        if (readBack is null || readBack.IsDeleted || string.IsNullOrWhiteSpace(readBack.IcsContent))
            return new WrittenResource(writtenHref, StrongETag(result.ETag), icsContent);

        var eTag = StrongETag(readBack.ETag);
        return new WrittenResource(writtenHref, string.IsNullOrEmpty(eTag) ? StrongETag(result.ETag) : eTag, readBack.IcsContent);
    }

    /// <summary>
    /// Lays the content's chosen fields over the VTODO of the same UID in <paramref name="sourceIcs"/>;
    /// null when there is no such VTODO to start from.
    /// </summary>
    private static string MergeTodo(string sourceIcs, CalDavTodoContent content, DateTime nowUtc)
    {
        if (string.IsNullOrWhiteSpace(sourceIcs))
            return null;

        Calendar calendar;
        Calendar fresh;
        try
        {
            calendar = Calendar.Load(sourceIcs);
            fresh = Calendar.Load(TaskIcsBuilder.BuildTodo(content, nowUtc));
        }
        catch (Exception)
        {
            return null;
        }

        var target = calendar?.Todos.FirstOrDefault(todo => todo.RecurrenceId is null
                                                             && string.Equals(todo.Uid?.Trim(), content.Uid, StringComparison.Ordinal));
        var source = fresh?.Todos.FirstOrDefault();
        if (target is null || source is null)
            return null;

        foreach (var (field, names) in FieldProperties)
        {
            if (!content.Fields.HasFlag(field))
                continue;

            foreach (var name in names)
            {
                foreach (var property in target.Properties.AllOf(name).ToList())
                    target.Properties.Remove(property);
                foreach (var property in source.Properties.AllOf(name))
                    target.Properties.Add(property.Copy<Ical.Net.CalendarProperty>());
            }

            // A new rule needs a start to anchor it; the fresh copy carries the one it chose.
            if (field == CalDavTodoFields.Recurrence && target.DtStart is null && source.DtStart is not null)
                target.DtStart = source.DtStart;
        }

        if (content.Fields.HasFlag(CalDavTodoFields.Reminder))
        {
            foreach (var alarm in target.Alarms.ToList())
                target.Children.Remove(alarm);
            foreach (var alarm in source.Alarms)
                target.Alarms.Add(alarm.Copy<Alarm>());
        }

        if (!string.IsNullOrWhiteSpace(content.ParentUid) && !target.RelatedComponents.Contains(content.ParentUid))
        {
            target.RelatedComponents.Clear();
            target.RelatedComponents.Add(content.ParentUid);
        }

        target.DtStamp = source.DtStamp;
        target.LastModified = source.DtStamp;
        return new CalendarSerializer().SerializeToString(calendar);
    }

    /// <summary>
    /// The changes since the list's stored sync token (RFC 6578), page after page; null when the
    /// collection offers no usable report, the token is refused, or the pages do not end, so the
    /// caller lists the whole collection instead.
    /// </summary>
    private async Task<SyncCollectionDelta> TryPullSyncCollectionDeltaAsync(ListContext context, CancellationToken cancellationToken)
    {
        var token = context.List.TaskDeltaLink;
        if (!context.Collection.SupportsSyncCollection || context.Flags.SyncCollectionRefused || string.IsNullOrWhiteSpace(token))
            return null;

        var changes = new Dictionary<string, CalDavResource>(StringComparer.Ordinal);
        for (var page = 0; page < MaximumSyncPages; page++)
        {
            CalDavSyncCollectionPage result;
            try
            {
                result = await _client.SyncCollectionAsync(context.Settings, context.Collection, token, cancellationToken).ConfigureAwait(false);
            }
            catch (DavRequestException exception) when (exception.IsUnsupportedRequest)
            {
                context.Flags.SyncCollectionRefused = true;
                Logger.Information("CalDAV server refused sync-collection for {ListName} ({StatusCode}); listing the collection",
                    context.List.Title, exception.StatusCode);
                return null;
            }
            catch (DavRequestException exception) when (exception.StatusCode is 403 or 409)
            {
                // An expired or unknown token (DAV:valid-sync-token) starts over from a full listing.
                Logger.Information("CalDAV sync token of {ListName} was refused ({StatusCode}); listing the collection",
                    context.List.Title, exception.StatusCode);
                return null;
            }

            // A resource reported on several pages counts once, with its latest state.
            foreach (var change in result.Changes ?? [])
                changes[CalDavSynchronizationEngine.ResourceKey(change.ExactHref)] = change;

            token = result.NextSyncToken;
            if (!result.IsTruncated)
                return new SyncCollectionDelta(changes.Values.ToList(), token ?? string.Empty);
        }

        return null;
    }
}
