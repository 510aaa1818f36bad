/*
 * Turns a reading document into what the presentation screen shows, and runs a session stopwatch.
 * SetDocument keeps the document only in the premium edition. It resets the stopwatch when the
 * customer id changes, then calls RefreshData, which rebuilds the summary lines and the three row
 * collections from scratch. The timer commands drive one shared Stopwatch, but the elapsed label
 * changes only when Tick is called, so something outside this class must call Tick repeatedly
 * while the timer runs. ReportChapterItem is a separate toggle row, and its fixed rows cannot be
 * edited.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using KimonPro.Application;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using KimonPro.Presentation.Navigation;
using FortuneKit.Presentation;

namespace KimonPro.Presentation.ViewModels;

public sealed partial class PresentationModeViewModel : ObservableObject
{
    /// <summary>
    /// Holds the last customer id seen, or "" when there was no document. It is kept even when the
    /// edition drops the document, so client changes still reset the timer.
    /// </summary>
    private string _customerId = "";
    private KimonReadingDocument? _document;
    private readonly Stopwatch _stopwatch = new();

    public IReadOnlyList<PresentationThemeOption> ThemeOptions { get; } =
    [
        new(PresentationTheme.BoardOverview, "盤の要点"),
        new(PresentationTheme.BestDirections, "目的別の最良方位"),
        new(PresentationTheme.PalaceGrid, "九宮の配置"),
        new(PresentationTheme.Kakkyoku, "格局")
    ];

    public ObservableCollection<KimonCockpitBest> BestDirections { get; } = [];
    public ObservableCollection<PresentationPalaceRow> Palaces { get; } = [];
    public ObservableCollection<PresentationKakkyokuRow> Kakkyoku { get; } = [];

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private string _customerName = "";

    [ObservableProperty]
    private PresentationTheme _selectedTheme = PresentationTheme.BoardOverview;

    [ObservableProperty]
    private string _subjectLine = "";

    [ObservableProperty]
    private string _boardLine = "";

    [ObservableProperty]
    private string _zhiLine = "";

    [ObservableProperty]
    private string _flagsLine = "";

    [ObservableProperty]
    private bool _isTimerRunning;

    [ObservableProperty]
    private string _elapsedLabel = "00:00";

    public void SetDocument(KimonReadingDocument? document)
    {
        var customerId = document?.Subject.CustomerId ?? "";
        // The comparison is ordinal, so reloading the same client keeps the timer running.
        // Switching clients, or going from a client to null (id ""), resets it.
        if (!string.Equals(_customerId, customerId, StringComparison.Ordinal))
        {
            ResetTimer();
        }

        _customerId = customerId;
        _document = AppEdition.IsPremium ? document : null;
        HasChart = _document is not null;
        CustomerName = _document?.Subject.DisplayName ?? "";
        RefreshData();
    }

    private void RefreshData()
    {
        // Clearing the collections first stops repeated calls from adding duplicate rows. It also
        // leaves them empty when there is no chart.
        BestDirections.Clear();
        Palaces.Clear();
        Kakkyoku.Clear();

        if (!AppEdition.IsPremium || _document is null)
        {
            SubjectLine = BoardLine = ZhiLine = FlagsLine = "";
            return;
        }

        var snapshot = KimonCockpitSnapshotBuilder.Build(_document);
        SubjectLine = snapshot.SubjectLine;
        BoardLine = snapshot.BoardLine;
        ZhiLine = snapshot.ZhiLine;
        FlagsLine = snapshot.FlagsLine;

        foreach (var item in snapshot.BestByPurpose)
        {
            BestDirections.Add(item);
        }

        // Rows are ordered by the numeric value of the Palace enum, not by the document's order.
        // Each row's flags are joined with "・", so a palace marked with both IsMonpaku and IsKuBo
        // shows "門迫・空亡", and a palace with no flags shows "".
        foreach (var palace in _document.Palaces.OrderBy(x => (int)x.Palace))
        {
            var flags = new List<string>();
            if (palace.IsMonpaku)
            {
                flags.Add("門迫");
            }
            if (palace.IsGekikei)
            {
                flags.Add("撃刑");
            }
            if (palace.IsNyubo)
            {
                flags.Add("入墓");
            }
            if (palace.IsKuBo)
            {
                flags.Add("空亡");
            }

            Palaces.Add(new PresentationPalaceRow(
                palace.PalaceNameKanji,
                palace.DirectionName,
                palace.StarName,
                palace.DoorName,
                palace.DeityName,
                $"天盤{palace.HeavenStemKanji}／地盤{palace.EarthStemKanji}",
                string.Join("・", flags)));
        }

        // Patterns for the whole chart come first under "盤全体". The per-palace patterns follow in
        // the document's own palace order, not the sorted order used above.
        foreach (var item in _document.GlobalKakkyoku)
        {
            Kakkyoku.Add(new PresentationKakkyokuRow("盤全体", item.Name, item.Kind, item.Meaning));
        }
        foreach (var palace in _document.Palaces)
        {
            foreach (var item in palace.Kakkyoku)
            {
                Kakkyoku.Add(new PresentationKakkyokuRow(palace.PalaceNameKanji, item.Name, item.Kind, item.Meaning));
            }
        }
    }

    [RelayCommand]
    private void SelectTheme(PresentationTheme theme)
    {
        SelectedTheme = theme;
    }

    [RelayCommand]
    private void StartTimer()
    {
        // Only starting is limited to premium; stop and reset always work. Checking IsRunning
        // keeps a second start from doing anything.
        if (!AppEdition.IsPremium || _stopwatch.IsRunning)
        {
            return;
        }

        _stopwatch.Start();
        IsTimerRunning = true;
        // Tick is called at once so the label shows the current time as soon as the state changes.
        Tick();
    }

    [RelayCommand]
    private void StopTimer()
    {
        _stopwatch.Stop();
        IsTimerRunning = false;
        Tick();
    }

    [RelayCommand]
    private void ResetTimer()
    {
        _stopwatch.Reset();
        IsTimerRunning = false;
        ElapsedLabel = FormatElapsed(0);
    }

    /// <summary>
    /// The label changes only if the stopwatch is running or has some time recorded. After a reset,
    /// the "00:00" written by ResetTimer stays. Fractions of a second are cut off, so 59.9 s shows
    /// as "00:59".
    /// </summary>
    public void Tick()
    {
        if (_stopwatch.IsRunning || _stopwatch.Elapsed > TimeSpan.Zero)
        {
            ElapsedLabel = FormatElapsed((int)_stopwatch.Elapsed.TotalSeconds);
        }
    }

    private static string FormatElapsed(int totalSeconds)
    {
        // Negative input is raised to zero. For example, 125 gives "02:05", and 3725 gives
        // "1:02:05" because the hour is shown once Hours is above zero.
        var elapsed = TimeSpan.FromSeconds(Math.Max(0, totalSeconds));
        return elapsed.Hours > 0
            ? elapsed.ToString(@"h\:mm\:ss")
            : elapsed.ToString(@"mm\:ss");
    }
}

public sealed partial class ReportChapterItem : ObservableObject
{
    [ObservableProperty]
    private bool _isEnabled;

    public ReportChapterItem(string key, string displayName, string description, bool isEnabled, bool isFixed = false)
    {
        Key = key;
        DisplayName = displayName;
        Description = description;
        // Assigning the field directly, not the generated property, sets the starting value
        // without raising a change notification.
        _isEnabled = isEnabled;
        IsFixed = isFixed;
    }

    public string Key { get; }
    public string DisplayName { get; }
    public string Description { get; }
    public bool IsFixed { get; }
    /// <summary>
    /// Fixed rows cannot be edited and are drawn at 0.6 opacity. All other rows are drawn fully
    /// opaque.
    /// </summary>
    public bool CanEdit => !IsFixed;
    public double RowOpacity => IsFixed ? 0.6 : 1.0;
}
