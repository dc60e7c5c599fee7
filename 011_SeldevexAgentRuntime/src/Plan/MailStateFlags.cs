using System;

namespace Seldevex.Agent.Runtime.Plan;

[Flags]
public enum MailStateFlags
{
    /// <summary>
    /// Zero is the empty combination. The other values are single bits and combine.
    /// </summary>
    Any = 0,
    Unread = 1,
    Read = 2,
    Flagged = 4,
    HasAttachments = 8,
    Important = 16,
    Draft = 32,
}
