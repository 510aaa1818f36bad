/*
 * Keeps two editable chapter lists, one per report preset, and hands the one picked by the
 * selected index to the view as ActiveChapters. The constructor loads the saved layout once.
 * Populate merges the saved order with the catalog and places the movable chapters between a fixed
 * cover item and a fixed closing item. The move commands reorder only the active list and never
 * cross the fixed ends. Save writes both lists back without the fixed items, so the next Load adds
 * them again. Load and Save both stop with a status message unless the premium edition is active,
 * and Load then leaves both lists empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using KimonPro.Application.Operations;
using KimonPro.Presentation.Navigation;

namespace KimonPro.Presentation.ViewModels;

/// <summary>
/// 鑑定書スタジオ(Premium)。標準鑑定書 / 完全鑑定書の2プリセットごとに、章の ON/OFF・並び順・独自章を編集して保存する。
/// </summary>
public sealed partial class ReportStudioViewModel : ObservableObject
{
    /// <summary>常に先頭に置く固定章と末尾に置く固定章のキー。</summary>
    private const string CoverKey = "__cover__";
    private const string ClosingKey = "__closing__";

    private readonly IReportLayoutStore _store;

    public ReportStudioViewModel(IReportLayoutStore store)
    {
        _store = store;
        // The collections are created before Load because Populate clears and fills them in place,
        // so bindings keep pointing at the same instances.
        StandardChapters = new ObservableCollection<ReportChapterItem>();
        CompleteChapters = new ObservableCollection<ReportChapterItem>();
        Load();
    }

    public ObservableCollection<ReportChapterItem> StandardChapters { get; }
    public ObservableCollection<ReportChapterItem> CompleteChapters { get; }

    // 0=標準鑑定書 / 1=完全鑑定書
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsStandardTarget), nameof(ActiveChapters), nameof(ActiveTargetLabel))]
    private int _selectedTargetIndex;

    /// <summary>
    /// Any index other than 0, not only 1, selects the complete preset.
    /// </summary>
    public bool IsStandardTarget => SelectedTargetIndex == 0;
    public ObservableCollection<ReportChapterItem> ActiveChapters => IsStandardTarget ? StandardChapters : CompleteChapters;
    public string ActiveTargetLabel => IsStandardTarget ? "標準鑑定書" : "完全鑑定書";

    [ObservableProperty] private string _customChapterTitle = "";
    [ObservableProperty] private string _customChapterBody = "";
    [ObservableProperty] private string _statusMessage;

    private void Load()
    {
        if (!AppEdition.IsPremium)
        {
            StatusMessage = "鑑定書スタジオはプロプレミアム版限定の機能です。";
            return;
        }

        // A null result is handled by the null-conditional reads: each list then follows catalog
        // order with every chapter enabled, and the custom title and body become empty strings.
        var settings = _store.Load();
        Populate(StandardChapters, ReportLayoutCatalog.StandardChapters, settings?.StandardChapters);
        Populate(CompleteChapters, ReportLayoutCatalog.CompleteChapters, settings?.CompleteChapters);
        CustomChapterTitle = settings?.CustomChapterTitle ?? "";
        CustomChapterBody = settings?.CustomChapterBody ?? "";
    }

    /// <summary>保存済み並び順に沿って章リストを組み立てる(固定章を先頭・末尾に置く)。</summary>
    private static void Populate(
        ObservableCollection<ReportChapterItem> target,
        IReadOnlyList<ReportChapterInfo> catalog,
        IReadOnlyList<ReportChapterSetting> saved)
    {
        target.Clear();
        target.Add(new ReportChapterItem(CoverKey, "表紙", "商品名・お客様名・作成日（常に先頭・無効化不可）", true, true));

        var orderedKeys = new List<string>();
        var enabledByKey = new Dictionary<string, bool>();
        if (saved != null && saved.Count > 0)
        {
            foreach (var setting in saved)
            {
                // A key that appears twice keeps its first position and its first enabled flag.
                if (orderedKeys.Contains(setting.Key)) continue;
                // The double negative is true when some catalog entry has this key, so a saved key
                // that is no longer in the catalog is dropped.
                if (!catalog.All(c => c.Key != setting.Key)) // カタログに無い章は捨てる
                {
                    orderedKeys.Add(setting.Key);
                    enabledByKey[setting.Key] = setting.Enabled;
                }
            }
        }
        // カタログの定義順で、まだ並び順に含まれていない章を末尾側に入れる(カタログにある章は失わない)。
        foreach (var catalogKey in catalog.Select(c => c.Key))
            if (!orderedKeys.Contains(catalogKey)) orderedKeys.Add(catalogKey);

        foreach (var key in orderedKeys)
        {
            // Every key in orderedKeys came from the catalog, so First always finds a match.
            var info = catalog.First(c => c.Key == key);
            // A chapter with no saved flag, such as one added to the catalog since the last save,
            // starts enabled.
            var enabled = enabledByKey.TryGetValue(key, out var e) ? e : true;
            target.Add(new ReportChapterItem(key, info.DisplayName, info.Description, enabled, false));
        }

        target.Add(new ReportChapterItem(ClosingKey, "結び・免責", "免責文を含む結びのページ（常に末尾・無効化不可）", true, true));
    }

    [RelayCommand]
    private void MoveChapterUp(ReportChapterItem item) => Move(item, -1);

    [RelayCommand]
    private void MoveChapterDown(ReportChapterItem item) => Move(item, +1);

    private void Move(ReportChapterItem item, int delta)
    {
        if (item == null || item.IsFixed) return;
        var list = ActiveChapters;
        var from = list.IndexOf(item);
        if (from < 0) return;
        var to = from + delta;
        // With cover, A, B, C and closing (Count 5), moving A up gives to 0 and moving C down
        // gives to 4, which is Count - 1, so both are rejected.
        if (to <= 0 || to >= list.Count - 1) return; // 固定章(表紙/結び)の場所には入れない
        list.Move(from, to);
    }

    [RelayCommand]
    private void Save()
    {
        if (!AppEdition.IsPremium)
        {
            StatusMessage = "鑑定書スタジオはプロプレミアム版限定の機能です。";
            return;
        }

        var settings = new ReportLayoutSettings(
            ToSettings(StandardChapters),
            ToSettings(CompleteChapters),
            (CustomChapterTitle ?? "").Trim(),
            (CustomChapterBody ?? "").Trim());
        _store.Save(settings);
        StatusMessage = "鑑定書スタジオの設定を保存しました。次回のPDF出力から反映されます。";
    }

    /// <summary>
    /// Fixed items are left out, so the cover and closing keys never reach the store.
    /// </summary>
    private static IReadOnlyList<ReportChapterSetting> ToSettings(ObservableCollection<ReportChapterItem> items)
        => items.Where(i => !i.IsFixed).Select(i => new ReportChapterSetting(i.Key, i.IsEnabled)).ToList();
}
