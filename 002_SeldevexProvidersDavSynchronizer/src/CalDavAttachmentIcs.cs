using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Seldevex.Providers.Dav.Synchronizers.CalDav;

/// <summary>
/// Edits the ATTACH properties of a calendar object's text.
/// </summary>
internal static class CalDavAttachmentIcs
{
    /// <summary>
    /// The object without the ATTACH properties whose MANAGED-ID is one of <paramref name="managedIds"/>.
    /// </summary>
    public static string RemoveManagedAttachments(string icsContent, IEnumerable<string> managedIds)
    {
        var ids = new HashSet<string>(managedIds ?? [], StringComparer.Ordinal);
        if (string.IsNullOrEmpty(icsContent) || ids.Count == 0)
            return icsContent;

        // Folded lines are joined first so a long ATTACH line is judged (and dropped) whole.
        var lines = new List<string>();
        foreach (var line in icsContent.Replace("\r\n", "\n").Split('\n'))
        {
            if (line.Length > 0 && line[0] is ' ' or '\t' && lines.Count > 0)
                lines[^1] += line[1..];
            else
                lines.Add(line);
        }

        var output = new StringBuilder();
        foreach (var line in lines)
        {
            if (line.Length == 0 || IsRemovedAttachment(line, ids))
                continue;

            output.Append(line).Append("\r\n");
        }

        return output.ToString();
    }

    private static bool IsRemovedAttachment(string line, HashSet<string> ids)
    {
        if (!line.StartsWith("ATTACH", StringComparison.OrdinalIgnoreCase) || line.Length < 7 || line[6] is not (';' or ':'))
            return false;

        var colon = line.IndexOf(':');
        var parameters = colon < 0 ? string.Empty : line[..colon];
        return parameters.Split(';')
            .Select(parameter => parameter.Split('=', 2))
            .Any(pair => pair.Length == 2
                         && pair[0].Equals("MANAGED-ID", StringComparison.OrdinalIgnoreCase)
                         && ids.Contains(pair[1].Trim('"')));
    }
}
