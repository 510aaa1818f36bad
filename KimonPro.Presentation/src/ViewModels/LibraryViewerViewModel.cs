/*
 * Loads the premium entries once, derives the totals and the per-category counts from them, and
 * keeps one observable Entries collection that RefreshEntries rebuilds whenever the category, the
 * search text or the related-only flag changes. SetDocument takes the current chart and computes a
 * set of (category, key) pairs. Both the related count and the related-only filter read that set.
 * Filters apply in this order: category, related, then keyword.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using KimonPro.Application.Readings;
using KimonPro.Presentation.Navigation;
using KimonPro.Text.Library;
using System.Collections.ObjectModel;

namespace KimonPro.Presentation.ViewModels;

/// <summary>
/// 開運奇門 解説辞典（Premium）の閲覧専用 ViewModel。
/// カテゴリ・検索・関連ページのみ。
/// </summary>
public sealed partial class LibraryViewerViewModel : ObservableObject
{
    /// <summary>
    /// Sentinel name for the "all" row; RefreshEntries skips category filtering when the selected
    /// row carries it.
    /// </summary>
    public const string AllCategoryKey = "__ALL__";

    private readonly IReadOnlyList<PremiumReadingEntry> _allEntries;
    private HashSet<(string Category, string Key)>? _relatedKeys;

    /// <summary>一覧表示用の総件数（＝収録本数）。</summary>
    public int TotalCount { get; }

    /// <summary>本文の総文字数。</summary>
    public int TotalCharCount { get; }

    /// <summary>ヘッダー表示「収録：全N本・M字」。</summary>
    public string HeaderStats { get; }

    public LibraryViewerViewModel()
    {
        // Non-premium editions get an empty list, so every count is zero and Categories holds only
        // the "all" row.
        _allEntries = AppEdition.IsPremium ? PremiumReadingLibrary.AllEntries().ToList() : new List<PremiumReadingEntry>();
        TotalCount = _allEntries.Count;
        // Counts UTF-16 chars, so bodies of 1000 and 2500 chars give 3500, shown with group
        // separators via N0.
        TotalCharCount = _allEntries.Sum(e => e.Body.Length);
        HeaderStats = $"収録：全{TotalCount}本・{TotalCharCount:N0}字";

        var categories = new List<LibraryCategoryItem>
        {
            new LibraryCategoryItem(AllCategoryKey, "すべて", TotalCount),
        };
        // Categories listed in CategoryOrder come first in that order; unknown ones map to
        // int.MaxValue and keep their grouping order because OrderBy is stable.
        categories.AddRange(_allEntries
            .GroupBy(e => e.Category, StringComparer.Ordinal)
            .Select(g => new LibraryCategoryItem(g.Key, g.Key, g.Count()))
            .OrderBy(c => CategoryIndex(c.Name)));
        Categories = categories;

        Entries = new ObservableCollection<PremiumReadingEntry>();
        // Setting the backing field skips the change hook, so the explicit RefreshEntries below is
        // the single initial fill.
        _selectedCategory = Categories[0];
        RefreshEntries();
    }

    /// <summary>左カテゴリ一覧（すべて・各カテゴリ）。</summary>
    public IReadOnlyList<LibraryCategoryItem> Categories { get; }

    [ObservablePropertyAttribute] private LibraryCategoryItem _selectedCategory;
    [ObservablePropertyAttribute] private PremiumReadingEntry? _selectedEntry;
    [ObservablePropertyAttribute] private bool _hasChart;
    [ObservablePropertyAttribute] private bool _relatedOnly;
    [ObservablePropertyAttribute] private int _relatedCount;
    [ObservablePropertyAttribute] private int _hitCount;

    /// <summary>
    /// 検索文字列（タイトル・本文の部分一致）。既定は空文字＝無指定。
    /// </summary>
    [ObservablePropertyAttribute]
    private string _searchText = "";

    public ObservableCollection<PremiumReadingEntry> Entries { get; }

    /// <summary>
    /// 現行チャートに関連する辞典項目のキー集合を再計算し、
    /// 該当件数と「今のチャートで参照 N」を更新する。チャート差し替え・再生成時にビューから呼ぶ。
    /// </summary>
    public void SetDocument(KimonReadingDocument? document)
    {
        HasChart = document is not null;
        // The set stays null without a chart or outside premium, which makes the related-only
        // filter a no-op.
        _relatedKeys = document is not null && AppEdition.IsPremium
            ? BuildRelatedKeys(document)
            : null;
        RelatedCount = _relatedKeys is null
            ? 0
            : _allEntries.Count(e => _relatedKeys.Contains((e.Category, e.Key)));
        // If RelatedOnly was true, this assignment already triggers a refresh through its hook;
        // the call below covers every other case.
        if (!HasChart) RelatedOnly = false;
        RefreshEntries();
    }

    partial void OnSelectedCategoryChanged(LibraryCategoryItem? value) => RefreshEntries();

    partial void OnSearchTextChanged(string? value) => RefreshEntries();

    partial void OnRelatedOnlyChanged(bool value) => RefreshEntries();

    private void RefreshEntries()
    {
        IEnumerable<PremiumReadingEntry> filtered = _allEntries;
        if (SelectedCategory is not null && SelectedCategory.Name != AllCategoryKey)
            filtered = filtered.Where(e => e.Category == SelectedCategory.Name);
        if (RelatedOnly && _relatedKeys is not null)
            filtered = filtered.Where(e => _relatedKeys.Contains((e.Category, e.Key)));

        // A whitespace-only keyword means no text filter; otherwise a title or body match,
        // case-insensitive, keeps the entry.
        var keyword = SearchText?.Trim() ?? "";
        if (keyword.Length > 0)
        {
            filtered = filtered.Where(e =>
                e.Title.Contains(keyword, StringComparison.OrdinalIgnoreCase)
             || e.Body.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        // Materialising once lets the count and the selection check reuse the result, and Entries
        // is refilled in place so bindings keep the same collection.
        var list = filtered.ToList();
        Entries.Clear();
        foreach (var entry in list) Entries.Add(entry);
        HitCount = list.Count;

        // Keeps the current selection if it survived filtering; otherwise selects the first hit,
        // or null when nothing matched.
        if (SelectedEntry is null || !list.Contains(SelectedEntry))
            SelectedEntry = list.FirstOrDefault();
    }

    private static readonly string[] CategoryOrder = new[]
    {
        "八門×目的", "九星×宮", "八神×目的", "十干剋応", "格局", "方位×目的", "用神別",
    };

    private static int CategoryIndex(string category)
    {
        // For example, "格局" yields 4, while a category not in the array sorts last.
        var idx = Array.IndexOf(CategoryOrder, category);
        return idx < 0 ? int.MaxValue : idx;
    }

    /// <summary>
    /// 現行チャートの採用件（凝縮グループ＋単独）から、辞典項目を照合可能なキー集合を作る。
    /// </summary>
    private static HashSet<(string Category, string Key)> BuildRelatedKeys(
        KimonReadingDocument document)
    {
        var keys = new HashSet<(string Category, string Key)>();
        // Every item of every returned group contributes its pair; repeated pairs collapse in the
        // set.
        var groups = KimonDeepReading.SelectForReading(document, true);
        foreach (var group in groups)
            foreach (var item in group.Items)
                keys.Add((item.Category, item.Key));
        return keys;
    }
}

/// <summary>カテゴリ一覧1行（キー・表示名・件数）。</summary>
public sealed record LibraryCategoryItem(string Name, string DisplayName, int Count);
