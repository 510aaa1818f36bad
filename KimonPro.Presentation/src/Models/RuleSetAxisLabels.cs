/*
 * Pairs each rule-set option value with its button label and converts in both directions. If a
 * lookup finds no match, it returns the first entry of the axis array, so that entry must stay the
 * standard choice.
 */
using System.Collections.Generic;
using System.Linq;
using KimonPro.Core.Domain;
using KimonPro.Rulesets;

namespace KimonPro.Presentation.Models;

/// <summary>ルールセット編集画面の軸ボタン用のラベル ↔ 値の対応表。</summary>
public static class RuleSetAxisLabels
{
    public static readonly (string Label, DayBoundaryMode Value)[] DayBoundary =
    {
        ("夜0時（正子）で日付を切替（標準）", DayBoundaryMode.Midnight),
        ("夜23時から翌日扱い（遅い子＝夜子時を翌日）", DayBoundaryMode.LateZiNextDay),
        ("子の刻（23-1時）を前半/後半で当日/翌日に分割", DayBoundaryMode.ZiSplit),
    };

    public static readonly (string Label, ZhiShiCountOrigin Value)[] ZhiShiOrigin =
    {
        ("実宮起点（標準・yifanzi/qfdk準拠）", ZhiShiCountOrigin.RawPalace),
        ("寄宮起点（askqimen流）", ZhiShiCountOrigin.YadorePalace),
    };

    public static readonly (string Label, DoorFollowMode Value)[] DoorFollow =
    {
        ("剛体リング（標準・陰陽遁共通の固定順で回転）", DoorFollowMode.RigidRing),
        ("陰遁で逆順に布置（askqimen流）", DoorFollowMode.ReverseInYin),
    };

    public static IReadOnlyList<string> Labels<T>((string Label, T Value)[] axis)
        => axis.Select(a => a.Label).ToArray();

    /// <summary>
    /// With no match, FirstOrDefault yields a default tuple whose Label is null, so the label of
    /// the first entry is returned.
    /// </summary>
    public static string LabelOf<T>((string Label, T Value)[] axis, T value)
        => axis.FirstOrDefault(a => a.Value!.Equals(value)).Label ?? axis[0].Label;

    public static T Parse<T>((string Label, T Value)[] axis, string label)
    {
        var match = axis.FirstOrDefault(a => a.Label == label);
        // The miss is detected by the null Label rather than by Value, because default(T) can
        // equal a real option.
        return match.Label is null ? axis[0].Value : match.Value;
    }
}
