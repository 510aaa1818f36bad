/*
 * Compares one chart moment across every school-rule profile and returns the rows for a comparison
 * table. EnumerateProfiles yields the standard profile first, followed by the variant
 * combinations. Build composes one reading per profile through the given composer. It keeps the
 * standard reading so that each later column can count the palaces and best directions that differ
 * from it. The order matters: standard data is captured from the first column, and the variants
 * are compared against it.
 */
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

/// <summary>流派比較の内容（解釈流派ごとの宮意味差分 / 流派比較プレビュー）。</summary>
/// <param name="Columns">日本標準を先頭とする全プロファイルの列。</param>
/// <param name="PalaceDiffs">どの宮がどの流派で日本標準とどう違ったか。</param>
public sealed record KimonRulesetComparisonContent(
    DateTime Moment,
    BanKind Kind,
    IReadOnlyList<string> PurposeLabels,
    IReadOnlyList<KimonRulesetColumn> Columns,
    IReadOnlyList<KimonRulesetPalaceDiff> PalaceDiffs);

public static class KimonRulesetComparisonBuilder
{
    /// <summary>
    /// Each label list fixes both the enum values that are iterated and the text used in column
    /// labels, so adding an entry here adds comparison columns.
    /// </summary>
    public static readonly IReadOnlyList<(DayBoundaryMode Mode, string Label)> DayBoundaryLabels =
    [
        (DayBoundaryMode.Midnight, "夜0時切替"),
        (DayBoundaryMode.LateZiNextDay, "23時切替"),
        (DayBoundaryMode.ZiSplit, "子刻分割"),
    ];

    public static readonly IReadOnlyList<(ZhiShiCountOrigin Origin, string Label)> ZhiShiOriginLabels =
    [
        (ZhiShiCountOrigin.RawPalace, "実宮起点"),
        (ZhiShiCountOrigin.YadorePalace, "寄宮起点"),
    ];

    public static readonly IReadOnlyList<(DoorFollowMode Mode, string Label)> DoorFollowLabels =
    [
        (DoorFollowMode.RigidRing, "剛体リング"),
        (DoorFollowMode.ReverseInYin, "陰遁逆順"),
    ];

    /// <summary>流派比較の対象列。先頭は日本標準、以降は境界×直使起点×八門追従の
    /// 全 12 通りから日本標準と重複するセルを除いたもの。</summary>
    public static IReadOnlyList<(KimonProfile Profile, string Label, bool IsStandard)> EnumerateProfiles()
    {
        var list = new List<(KimonProfile, string, bool)> { (KimonProfilePresets.Standard, "日本標準（標準）", true) };
        foreach (var (mode, boundaryLabel) in DayBoundaryLabels)
        {
            foreach (var (origin, originLabel) in ZhiShiOriginLabels)
            {
                foreach (var (door, doorLabel) in DoorFollowLabels)
                {
                    // Skips one of the 3×2×2 = 12 combinations, leaving 11 variant columns plus
                    // the standard column.
                    if (mode == DayBoundaryMode.Midnight && origin == ZhiShiCountOrigin.RawPalace && door == DoorFollowMode.RigidRing)
                    {
                        continue;
                    }

                    var profile = KimonProfilePresets.UserDefined(mode, origin, door);
                    list.Add((profile, $"{boundaryLabel}／{originLabel}／{doorLabel}", false));
                }
            }
        }

        return list;
    }

    public static KimonRulesetComparisonContent Build(DateTime moment, BanKind kind, KimonReadingComposer composer)
    {
        var purposes = KimonDirectionWheel.Purposes;
        var columns = new List<KimonRulesetColumn>();
        var diffs = new List<KimonRulesetPalaceDiff>();
        KimonReadingDocument? standard = null;
        IReadOnlyList<string>? standardBest = null;

        foreach (var (profile, label, isStandard) in EnumerateProfiles())
        {
            var request = new KimonReadingRequest(
                "流派比較", null, moment, kind, profile, HoiPurpose.General, null, null);
            var doc = composer.Compose(request);
            var best = purposes.Select(p => doc.HoiNav.First(n => n.Purpose == p)).Select(n => $"{n.BestDirectionName}（{n.BestScore}点）").ToList();

            var diffCount = 0;
            if (isStandard)
            {
                standard = doc;
                standardBest = best;
            }
            else if (standard is not null)
            {
                foreach (var palace in doc.Palaces)
                {
                    // Palaces are matched by their palace value, not by position. First throws if
                    // the standard reading lacks that palace.
                    var s = standard.Palaces.First(p => p.Palace == palace.Palace);
                    var standardText = PalaceText(s);
                    var alt = PalaceText(palace);
                    if (standardText != alt)
                    {
                        diffCount++;
                        diffs.Add(new KimonRulesetPalaceDiff(label, palace.PalaceNameKanji + "（" + palace.DirectionName + "）", standardText, alt));
                    }
                }
            }

            // The score is part of the text, so the same direction with a new score counts as
            // changed. For example, standard ["北（8点）","南（5点）"] against ["北（8点）","東（5点）"] gives 1.
            var bestChanged = isStandard || standardBest is null ? 0 : best.Where((text, i) => text != standardBest[i]).Count();
            columns.Add(new KimonRulesetColumn(
                profile.Id + (isStandard ? "" : $":{profile.DayBoundary}/{profile.ZhiShiOrigin}/{profile.DoorFollow}"),
                label, isStandard,
                $"{KimonToolLabels.DunLabel(doc.Chart.Dun)}{doc.Chart.JuNumber}局",
                doc.Overview.ZhiFuText, doc.Overview.ZhiShiText,
                diffCount, best, bestChanged));
        }

        // Labels are built from the same Purposes list, so they line up with each column's best
        // list.
        var purposeLabels = purposes.Select(KimonTextKeys.Label).ToList();
        return new KimonRulesetComparisonContent(moment, kind, purposeLabels, columns, diffs);
    }

    // 宮別本文が変わったかは九星・八門・八神のテキスト列で判定する。
    private static string PalaceText(KimonPalaceSection s) => $"{s.StarName}・{s.DoorName}・{s.DeityName}";
}
