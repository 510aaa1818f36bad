/*
 * Holds one customer's reading and turns it into summary lines, best-direction items and theme
 * sections. It also runs a session stopwatch and keeps that customer's note history through
 * ICockpitNoteStore. SetDocument is the entry point: when the customer changes it clears the timer
 * and note draft, keeps the document and text only in the premium edition, then refreshes the
 * snapshot, sections and history. Every command checks AppEdition.IsPremium first and reports its
 * outcome in NoteStatus instead of throwing, and store exceptions are caught and shown the same
 * way. ElapsedLabel changes only when Tick or a timer command runs, because the class schedules no
 * periodic call.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using FortuneKit.Presentation.Services;

namespace KimonPro.Presentation.ViewModels;

/// <summary>
/// ライブ鑑定コックピット。鑑定の要約、テーマ別の見出し抽出、鑑定時間計、
/// 顧客ごとの鑑定メモ履歴を扱う。
/// </summary>
public sealed partial class LiveCockpitViewModel : ObservableObject
{
    private const string PremiumOnlyMessage = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
    private readonly ICockpitNoteStore _noteStore;
    private readonly IConfirmationDialog? _confirmationDialog;
    /// <summary>
    /// One stopwatch is shared by the timer commands and SaveNoteToHistory, which stores its
    /// elapsed whole seconds with each note.
    /// </summary>
    private readonly Stopwatch _stopwatch = new();
    /// <summary>
    /// Stays null outside the premium edition, so RefreshSnapshot falls back to the placeholder
    /// lines.
    /// </summary>
    private KimonPro.Application.Readings.KimonReadingDocument? _document;
    private string _readingText = "";
    /// <summary>
    /// Compared ordinally in SetDocument to detect a customer switch. An empty value means no
    /// customer is selected, which blocks loading and saving notes.
    /// </summary>
    private string _customerId = "";
    private string _subjectKey = "";

    [ObservableProperty] private bool _hasChart;

    [ObservableProperty] private string _subjectLine = "顧客を選び、鑑定を実行すると要約が表示されます。";

    [ObservableProperty] private string _boardLine = "";

    [ObservableProperty] private string _zhiLine = "";

    [ObservableProperty] private string _flagsLine = "";

    /// <summary>
    /// A change triggers OnSelectedThemeChanged, which re-extracts the sections for the new theme.
    /// </summary>
    [ObservableProperty] private string _selectedTheme;

    [ObservableProperty] private string _noteText = "";

    [ObservableProperty] private string _noteStatus = "鑑定メモを入力し、「メモを履歴に保存」で保存できます。";

    [ObservableProperty] private CockpitNoteListItem? _selectedNote;

    /// <summary>
    /// An empty value means no edit is in progress. UpdateSelectedNote relies on this id rather
    /// than SelectedNote, so the list selection can move while an edit is pending.
    /// </summary>
    [ObservableProperty] private string _editingEntryId = "";

    [ObservableProperty] private bool _isTimerRunning;

    [ObservableProperty] private string _elapsedLabel = "00:00";

    public LiveCockpitViewModel(
        ICockpitNoteStore noteStore,
        IConfirmationDialog? confirmationDialog = null)
    {
        _noteStore = noteStore;
        _confirmationDialog = confirmationDialog;
        ThemeLabels = KimonCockpitThemes.Labels;
        Sections = new ObservableCollection<KimonCockpitSection>();
        BestDirections = new ObservableCollection<KimonCockpitBest>();
        NoteHistory = new ObservableCollection<CockpitNoteListItem>();
        // Writing the field directly skips the generated change hook and its section refresh,
        // which would have no reading text to work on yet.
        _selectedTheme = ThemeLabels[0];
    }

    public IReadOnlyList<string> ThemeLabels { get; }
    public ObservableCollection<KimonCockpitSection> Sections { get; }
    public ObservableCollection<KimonCockpitBest> BestDirections { get; }
    public ObservableCollection<CockpitNoteListItem> NoteHistory { get; }
    public string CustomerId => _customerId;

    public void SetDocument(KimonPro.Application.Readings.KimonReadingDocument? document, string? readingText)
    {
        var customerId = document?.Subject.CustomerId ?? "";
        var subjectKey = document?.Subject.SubjectKey ?? "";
        // Only a different customer clears the timer and draft, so re-running a reading for the
        // same customer keeps both. A null document maps to "", so clearing the chart counts as a
        // switch away from a selected customer.
        if (!string.Equals(_customerId, customerId, StringComparison.Ordinal))
        {
            ResetTimer();
            NoteText = "";
            EditingEntryId = "";
            SelectedNote = null;
        }

        // プレミアム版でなければドキュメントと鑑定文を保持しない。
        _document = KimonPro.Presentation.Navigation.AppEdition.IsPremium ? document : null;
        _readingText = KimonPro.Presentation.Navigation.AppEdition.IsPremium ? (readingText ?? "") : "";
        // The id is kept even outside the premium edition, so RefreshNoteHistory's own edition
        // check is what shows the premium-only message.
        _customerId = customerId;
        _subjectKey = subjectKey;
        HasChart = KimonPro.Presentation.Navigation.AppEdition.IsPremium && document is not null;
        // Each refresh reads the fields set above, so they must run after those assignments.
        RefreshSnapshot();
        RefreshSections();
        RefreshNoteHistory();
    }

    private void RefreshSnapshot()
    {
        BestDirections.Clear();
        if (!KimonPro.Presentation.Navigation.AppEdition.IsPremium || _document is null)
        {
            SubjectLine = "顧客を選び、鑑定を実行すると要約が表示されます。";
            BoardLine = "";
            ZhiLine = "";
            FlagsLine = "";
            return;
        }

        var snapshot = KimonCockpitSnapshotBuilder.Build(_document);
        SubjectLine = snapshot.SubjectLine;
        BoardLine = snapshot.BoardLine;
        ZhiLine = snapshot.ZhiLine;
        FlagsLine = snapshot.FlagsLine;
        foreach (var best in snapshot.BestByPurpose)
        {
            BestDirections.Add(best);
        }
    }

    [RelayCommand]
    private void SelectTheme(string theme) => SelectedTheme = theme;

    /// <summary>
    /// Also fires when BeginEditSelectedNote restores a note's theme, so the sections follow the
    /// note being edited.
    /// </summary>
    partial void OnSelectedThemeChanged(string value) => RefreshSections();

    private void RefreshSections()
    {
        Sections.Clear();
        if (!KimonPro.Presentation.Navigation.AppEdition.IsPremium || string.IsNullOrWhiteSpace(_readingText))
        {
            return;
        }
        foreach (var section in KimonCockpitThemes.Extract(_readingText, SelectedTheme))
        {
            Sections.Add(section);
        }
    }

    private void RefreshNoteHistory()
    {
        NoteHistory.Clear();
        if (!KimonPro.Presentation.Navigation.AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "顧客を選ぶと、その方の鑑定メモ履歴を表示します。";
            return;
        }
        try
        {
            // Sorted newest first. The display line joins local save time, theme and formatted
            // elapsed time with the text, so 754 seconds shows as 12:34.
            foreach (var entry in _noteStore.Load(_customerId).OrderByDescending(e => e.SavedAt))
            {
                NoteHistory.Add(new CockpitNoteListItem(
                    entry.EntryId,
                    entry.SavedAt,
                    entry.Theme,
                    entry.ElapsedSeconds,
                    entry.Text,
                    $"{entry.SavedAt.ToLocalTime():yyyy/MM/dd HH:mm}（{entry.Theme}・{FormatElapsed(entry.ElapsedSeconds)}）\n{entry.Text}"));
            }
            // Set only after a full load. A load that throws partway leaves the entries added so
            // far in NoteHistory.
            NoteStatus = NoteHistory.Count == 0
                ? "この方の鑑定メモ履歴はまだありません。"
                : $"この方の鑑定メモ履歴 {NoteHistory.Count} 件。";
        }
        catch
        {
            NoteStatus = "鑑定メモ履歴を読み込めませんでした。";
        }
    }

    [RelayCommand]
    private void StartTimer()
    {
        if (!KimonPro.Presentation.Navigation.AppEdition.IsPremium || _stopwatch.IsRunning)
        {
            return;
        }
        // Start does not clear the elapsed time, so starting again after a stop keeps counting
        // from the earlier total.
        _stopwatch.Start();
        IsTimerRunning = true;
        Tick();
    }

    [RelayCommand]
    private void StopTimer()
    {
        // No edition check here; stopping and refreshing the label has an effect only when time
        // has already accumulated.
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

    /// <summary>経過時間の表示を更新する。</summary>
    public void Tick()
    {
        // After a reset the elapsed time is zero, so the label keeps the 00:00 set by ResetTimer.
        // Seconds are truncated, so 59.9 seconds shows as 00:59.
        if (_stopwatch.IsRunning || _stopwatch.Elapsed > TimeSpan.Zero)
        {
            ElapsedLabel = FormatElapsed((int)_stopwatch.Elapsed.TotalSeconds);
        }
    }

    [RelayCommand]
    private void SaveNoteToHistory()
    {
        if (!KimonPro.Presentation.Navigation.AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "メモを保存する顧客が選択されていません。";
            return;
        }
        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "保存するメモを入力してください。";
            return;
        }
        try
        {
            // The id is "N-" followed by the 32 hex digits of a new Guid, and the elapsed time is
            // truncated to whole seconds.
            var entry = new CockpitNoteEntry(
                DateTimeOffset.Now,
                SelectedTheme,
                (int)_stopwatch.Elapsed.TotalSeconds,
                NoteText.Trim(),
                $"N-{Guid.NewGuid():N}");
            _noteStore.Append(_customerId, entry);
            NoteText = "";
            EditingEntryId = "";
            // Reset after a successful append so the next session's note starts counting from
            // zero.
            ResetTimer();
            RefreshNoteHistory();
            // Set after RefreshNoteHistory because that method overwrites NoteStatus with the
            // entry count.
            NoteStatus = $"{_document?.Subject.DisplayName} 様の鑑定メモを履歴に保存しました（{DateTime.Now:HH:mm}）。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの保存に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void BeginEditSelectedNote()
    {
        if (!KimonPro.Presentation.Navigation.AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }
        if (SelectedNote is null)
        {
            NoteStatus = "編集するメモを履歴から選択してください。";
            return;
        }
        EditingEntryId = SelectedNote.EntryId;
        SelectedTheme = SelectedNote.Theme;
        NoteText = SelectedNote.Text;
        NoteStatus = "選択したメモを編集中です。修正後に「変更を保存」を押してください。";
    }

    [RelayCommand]
    private void UpdateSelectedNote()
    {
        if (!KimonPro.Presentation.Navigation.AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId) || string.IsNullOrWhiteSpace(EditingEntryId))
        {
            NoteStatus = "先に履歴から編集するメモを選択してください。";
            return;
        }
        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "メモ本文を空にはできません。";
            return;
        }
        // Looked up in the loaded history so the original SavedAt and ElapsedSeconds are kept;
        // only the theme and text change.
        var selected = NoteHistory.FirstOrDefault(x => x.EntryId == EditingEntryId);
        if (selected is null)
        {
            NoteStatus = "更新対象のメモが見つかりません。履歴を再読み込みしてください。";
            return;
        }

        try
        {
            var updated = new CockpitNoteEntry(
                selected.SavedAt,
                SelectedTheme,
                selected.ElapsedSeconds,
                NoteText.Trim(),
                selected.EntryId);
            _noteStore.Update(_customerId, updated);
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "鑑定メモの変更を保存しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの更新に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void DeleteSelectedNote()
    {
        if (!KimonPro.Presentation.Navigation.AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }
        if (SelectedNote is null)
        {
            NoteStatus = "削除するメモを履歴から選択してください。";
            return;
        }
        // With no dialog injected, deletion goes ahead without asking.
        if (_confirmationDialog is not null &&
            !_confirmationDialog.Confirm("鑑定メモの削除", "選択した鑑定メモを削除します。元に戻せません。"))
        {
            return;
        }
        try
        {
            // Deletes SelectedNote rather than EditingEntryId, and then drops any draft or edit in
            // progress.
            _noteStore.Delete(_customerId, SelectedNote.EntryId);
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "選択した鑑定メモを削除しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの削除に失敗しました: " + ex.Message;
        }
    }

    private static string FormatElapsed(int totalSeconds)
    {
        var span = TimeSpan.FromSeconds(Math.Max(0, totalSeconds));
        // The hour part appears only from one hour up, so 754 gives 12:34 and 3725 gives 1:02:05.
        return span.Hours > 0 ? span.ToString(@"h\:mm\:ss") : span.ToString(@"mm\:ss");
    }
}
