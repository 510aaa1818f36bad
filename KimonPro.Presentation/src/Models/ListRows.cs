/*
 * Holds the row types that the app's grids and lists show. All rows are immutable records except
 * SelectableMember, which wraps a customer and adds a selection flag that raises change
 * notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace KimonPro.Presentation.Models;

/// <summary>択日タブ 日リスト行。</summary>
public sealed record TakujitsuDayRow(DateOnly Date, string DateLabel, string WeekdayLabel, int Score);

/// <summary>方位吉凶タブ 時刻別スコア行。</summary>
public sealed record HoiTimeSlotRow(string TimeRangeLabel, string PalaceName, string DirectionName, int Score);

/// <summary>ルール比較タブ ルールセット表示行。</summary>
public sealed record RuleSetComparisonRow(
    string DisplayName,
    string DunLabel,
    string ZhiFuLabel,
    string ZhiShiLabel,
    string DifferenceMemo);

/// <summary>運勢サイクル DataGrid 行。</summary>
public sealed record FortuneCycleRow(
    string Label,
    string GanZhiKanji,
    string Level,
    int Score,
    bool IsCurrent);

/// <summary>相性タブ ペア表行。</summary>
public sealed record GroupPairRow(
    string NameA,
    string NameB,
    int Score,
    string Label);

/// <summary>人物選択用の 1 行。</summary>
public sealed partial class SelectableMember(Models.CustomerListItem customer) : ObservableObject
{
    /// <summary>
    /// Set once from the constructor argument and never reassigned, so DisplayName and BirthLabel
    /// always read from this same customer.
    /// </summary>
    public Models.CustomerListItem Customer { get; } = customer;

    public string DisplayName => Customer.DisplayName;

    /// <summary>
    /// For a 1985-03-07 birth date this gives "1985/03/07・" followed by the gender label; the "/"
    /// takes the current culture's date separator.
    /// </summary>
    public string BirthLabel => $"{Customer.BirthDate:yyyy/MM/dd}・{Customer.GenderLabel}";

    /// <summary>
    /// The toolkit generates this partial property so that setting it raises PropertyChanged.
    /// </summary>
    [ObservableProperty] public partial bool IsSelected { get; set; }
}

/// <summary>用語集 1 項目。</summary>
public sealed record GlossaryEntry(string Term, string Meaning);

/// <summary>マスター一覧 1 行。</summary>
public sealed record MasterRow(string Group, string Label, string Value, string Note);

/// <summary>顧客一覧 1 行。</summary>
public sealed record CustomerListItem(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    string GenderLabel,
    string LastReadingTheme);

/// <summary>誕生日アラート 1 行。</summary>
public sealed record CustomerAlert(string DisplayName, string DateLabel, string Label);

/// <summary>鑑定履歴 1 行。</summary>
public sealed record ReadingHistoryRow(string DateLabel, string Theme, string RuleSetName);

/// <summary>流派一覧 1 行。</summary>
public sealed record RuleSetViewItem(string RuleSetId, string DisplayName, string Description, bool IsEditable);
