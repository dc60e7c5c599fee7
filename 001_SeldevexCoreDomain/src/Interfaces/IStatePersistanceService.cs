using System;
using System.ComponentModel;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Listeners can bind through PropertyChanged, or subscribe to StatePropertyChanged, whose string
/// argument identifies the changed state.
/// </summary>
public interface IStatePersistanceService : INotifyPropertyChanged
{
    // This adds support for non-bindable state properties, but basically holds the single state source for the whole app.
    event EventHandler<string> StatePropertyChanged;

    public bool IsReadingMail { get; set; }
    public string CoreWindowTitle { get; set; }
    public string AppModeTitle { get; set; }

    public bool IsReaderNarrowed { get; set; }

    public SeldevexApplicationMode ApplicationMode { get; set; }
    public bool IsEventDetailsVisible { get; set; }

    public double OpenPaneLength { get; set; }
    public bool ShouldShiftMailRenderingDesign { get; set; }
    public double MailListPaneLength { get; set; }

    // Calendar display settings
    public CalendarDisplayType CalendarDisplayType { get; set; }
    /// <summary>
    /// The day count is read together with CalendarDisplayType.
    /// </summary>
    public int DayDisplayCount { get; set; }
}
