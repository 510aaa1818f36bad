/*
 * Converts a computed chart reading document into ready-made display strings and cells for a view.
 * The constructor does all the work once: it builds the header and label strings, then projects
 * each palace section into a grid cell using its grid position and markers. It then builds the
 * centre cell and the formation summary. The derived values are fixed after construction. The
 * section lists are read from the kept Document on every access.
 */
using System.Collections.Generic;
using System.Linq;
using KimonPro.Application.Readings;
using KimonPro.Presentation.Models;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;

namespace KimonPro.Presentation.ViewModels;

public sealed class ChartPresenter
{
    public ChartPresenter(KimonReadingDocument document)
    {
        Document = document;
        var chart = document.Chart;
        var overview = document.Overview;
        var kindLabel = chart.Kind == Core.Domain.BanKind.Toki ? "時盤" : "日盤";
        // Moment is formatted as year/month/day hour:minute, followed by the solar term name in
        // full-width brackets.
        HeaderLine = $"{document.ProfileDisplayName} - {kindLabel} - {chart.Moment:yyyy/MM/dd HH:mm}（{overview.SolarTermName}）";
        var dunLabel = DunLabel(chart.Dun);
        var yuanLabel = YuanLabel(chart.Yuan);
        // The dun label, the ju number and the yuan label are concatenated, so Dun.Yang, JuNumber
        // 3 and Yuan.Upper give "陽遁3局-上元".
        JuLabel = $"{dunLabel}{chart.JuNumber}局-{yuanLabel}";
        FuTouXunshuLabel = $"符頭{overview.FuTouKanji}日 旬首の儀{overview.XunshuGiKanji}";
        ZhiFuLabel = $"値符 {overview.ZhiFuText}";
        ZhiShiLabel = $"値使 {overview.ZhiShiText}";
        // Each KongWang branch is converted to kanji and joined with "-". An empty collection
        // leaves nothing after the space.
        KongWangLabel = $"空亡 {string.Join("-", chart.KongWang.Select(b => KanjiText.ToKanji(b)))}";
        MaStarLabel = $"駅馬 {KanjiText.ToKanji(chart.MaStar)}";
        FlagTexts = overview.SpecialFlagTexts;

        // The MaStar branch is resolved to a palace once, before the loop, and each cell then only
        // compares its own palace against that result.
        var maStarPalace = BaguaBranchMap.BranchToPalace.GetValueOrDefault(chart.MaStar);

        PalaceCells = document.Palaces
            .Select(p =>
            {
                (int row, int col) = PalaceGeography.GridPosition[p.Palace];
                // No formations gives an empty string. Otherwise the names are joined with "-", so
                // formations named A and B give "A-B".
                var kakkyoku = p.Kakkyoku.Count == 0 ? "" : string.Join("-", p.Kakkyoku.Select(k => k.Name));
                return new KimonPalaceCell(
                    GridRow: row,
                    GridCol: col,
                    Palace: p.Palace,
                    PalaceName: p.PalaceNameKanji,
                    DirectionName: p.DirectionName,
                    DeityName: p.DeityName,
                    StarName: p.StarName,
                    HeavenStemKanji: p.HeavenStemKanji,
                    DoorName: p.DoorName,
                    EarthStemKanji: p.EarthStemKanji,
                    IsZhiFu: p.Palace == chart.ZhiFu.Item2,
                    IsZhiShi: p.Palace == chart.ZhiShi.Item2,
                    IsChinYadore: p.Palace == chart.ChinYadorePalace,
                    IsKuBo: p.IsKuBo,
                    IsMaStarPalace: p.Palace == maStarPalace,
                    IsMonpaku: p.IsMonpaku,
                    IsGekikei: p.IsGekikei,
                    IsNyubo: p.IsNyubo,
                    KakkyokuSummary: kakkyoku);
            })
            .ToArray();

        // The centre cell reuses the dun and yuan labels computed above, so it and JuLabel always
        // agree.
        CenterCell = new KimonCenterCell(
            DunLabel: dunLabel,
            JuNumber: chart.JuNumber,
            YuanLabel: yuanLabel,
            XunshuGiKanji: overview.XunshuGiKanji,
            FuTouKanji: overview.FuTouKanji,
            FlagTexts: overview.SpecialFlagTexts);

        // HasGlobalKakkyoku tests the same count, so the placeholder sentence appears exactly when
        // that property is false.
        GlobalKakkyokuSummary = document.GlobalKakkyoku.Count == 0
            ? "成立している全局格はありません。"
            : string.Join("-", document.GlobalKakkyoku.Select(k => k.Name));
    }

    public KimonReadingDocument Document { get; }

    public string HeaderLine { get; }
    public string JuLabel { get; }
    public string FuTouXunshuLabel { get; }
    public string ZhiFuLabel { get; }
    public string ZhiShiLabel { get; }
    public string KongWangLabel { get; }
    public string MaStarLabel { get; }
    public IReadOnlyList<string> FlagTexts { get; }
    public bool HasFlags => FlagTexts.Count > 0;

    public IReadOnlyList<KimonPalaceCell> PalaceCells { get; }
    public KimonCenterCell CenterCell { get; }

    public string GlobalKakkyokuSummary { get; }
    public bool HasGlobalKakkyoku => Document.GlobalKakkyoku.Count > 0;

    public IReadOnlyList<KimonPalaceSection> PalaceSections => Document.Palaces;
    public IReadOnlyList<KimonThemeSection> Themes => Document.Themes;
    public IReadOnlyList<KimonHoiNavSection> HoiNav => Document.HoiNav;
    public KimonTakujitsuSection Takujitsu => Document.Takujitsu;

    public static string DunLabel(Dun dun) => dun == Dun.Yang ? "陽遁" : "陰遁";

    /// <summary>
    /// Every value other than Upper and Middle falls through to the third label.
    /// </summary>
    public static string YuanLabel(Yuan yuan) => yuan switch
    {
        Yuan.Upper => "上元",
        Yuan.Middle => "中元",
        _ => "下元",
    };

    public static string BanKindLabel(BanKind kind) => kind == BanKind.Toki ? "時盤" : "日盤";
}
