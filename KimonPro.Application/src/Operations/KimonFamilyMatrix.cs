/*
 * Family compatibility matrix: picks the most recently updated customers and reads every unordered
 * pair of them once on one shared chart. Each pair is composed in both orders, so the matrix shows
 * the relation with either member's day stem on the heaven plate. Pairs are listed with IndexA
 * below IndexB, in row order (0-1, 0-2, …, 1-2, …).
 */
using KimonPro.Application.Compatibility;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

/// <summary>家族相性マトリクスの本文（基準日時・流派・共通盤・メンバー・全組）。</summary>
public sealed record KimonFamilyMatrixContent(
    DateTime Moment,
    string ProfileName,
    string SharedBoardLine,
    IReadOnlyList<KimonFamilyMember> Members,
    IReadOnlyList<KimonFamilyPair> Pairs);

/// <summary>家族相性マトリクスPDFの出力結果（組数つき）。</summary>
public sealed record KimonFamilyPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int PairCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>マトリクスに載せる顧客を選ぶ。</summary>
public static class KimonFamilySelector
{
    /// <summary>組を作れる最少人数。</summary>
    public const int MinCount = 2;

    /// <summary>横向き1ページの表に収まる最多人数。</summary>
    public const int MaxCount = 8;

    /// <summary>
    /// Forces a count into 2..8: for example, 1 becomes 2 and 12 becomes 8. SelectRecent and Build
    /// do not clamp, so callers apply this themselves.
    /// </summary>
    public static int ClampCount(int count) => Math.Clamp(count, MinCount, MaxCount);

    /// <summary>
    /// 更新日時の新しい順に、名前のある顧客を最大 <paramref name="count"/> 名選ぶ（同じ ID は1回だけ）。
    /// </summary>
    public static IReadOnlyList<KimonFamilyMember> SelectRecent(
        IEnumerable<(string CustomerId, string DisplayName, DateOnly BirthDate, DateTimeOffset UpdatedAt)> customers,
        int count)
    {
        // The set fills while the query is enumerated, and ToList enumerates it once. Each call
        // therefore starts with an empty set, and IDs that differ only in letter case count as
        // different customers.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // Blank names are dropped before sorting, and the ID filter runs after sorting, so of
        // several entries with one ID the most recently updated one is kept. A count of zero or
        // less gives an empty list.
        return customers
            .Where(c => !string.IsNullOrWhiteSpace(c.DisplayName))
            .OrderByDescending(c => c.UpdatedAt)
            .Where(c => seen.Add(c.CustomerId))
            .Take(Math.Max(count, 0))
            .Select(c => new KimonFamilyMember(c.CustomerId, c.DisplayName.Trim(), c.BirthDate))
            .ToList();
    }
}

/// <summary>全メンバーの組ごとに相性を読み、マトリクスの本文を作る。</summary>
public static class KimonFamilyMatrixBuilder
{
    /// <summary>
    /// For n members this builds n(n-1)/2 pairs and calls the composer twice per pair. For example,
    /// 8 members give 28 pairs and 56 compositions; fewer than two members give no pairs.
    /// </summary>
    public static KimonFamilyMatrixContent Build(
        IReadOnlyList<KimonFamilyMember> members, DateTime moment, KimonProfile profile,
        IKimonCompatibilityComposer composer)
    {
        ArgumentNullException.ThrowIfNull(members);
        ArgumentNullException.ThrowIfNull(composer);
        var pairs = new List<KimonFamilyPair>();
        // Taken from the first pair's forward composition only; later pairs' shared charts are not
        // read.
        KimonChart? shared = null;
        for (var a = 0; a < members.Count; a++)
        {
            for (var b = a + 1; b < members.Count; b++)
            {
                // The forward reading puts member a first and supplies everything in the row
                // except the reverse relation.
                var forward = composer.Compose(new KimonCompatibilityRequest(Person(members[a]), Person(members[b]), moment, profile));
                // The reverse reading swaps the two members; only its day-stem relation name and
                // rank are kept.
                var reverse = composer.Compose(new KimonCompatibilityRequest(Person(members[b]), Person(members[a]), moment, profile));
                shared ??= forward.SharedChart;
                // A missing relation shows "―" as its name and leaves rank and meaning empty.
                pairs.Add(new KimonFamilyPair(
                    a, b,
                    members[a].DisplayName, members[b].DisplayName,
                    KanjiText.ToKanji(forward.PersonADayPillar), KanjiText.ToKanji(forward.PersonBDayPillar),
                    forward.DayStemRelation?.Name ?? "―", forward.DayStemRelation?.Rank ?? "", forward.DayStemRelation?.Meaning ?? "",
                    forward.IsBranchLiuHe,
                    forward.RelationshipNotes,
                    reverse.DayStemRelation?.Name ?? "―", reverse.DayStemRelation?.Rank ?? ""));
            }
        }

        // The board line always starts with the moment; the chart part is added only when at least
        // one pair was composed.
        var boardLine = $"{moment:yyyy年M月d日 H:mm}";
        if (shared is not null)
        {
            boardLine += $"　{KimonToolLabels.DunLabel(shared.Dun)}{shared.JuNumber}局・{KimonToolLabels.YuanLabel(shared.Yuan)}";
        }
        // Members are passed through as given, so each pair's IndexA and IndexB point into this
        // list.
        return new KimonFamilyMatrixContent(moment, profile.DisplayName, boardLine, members, pairs);
    }

    private static KimonCompatibilityPerson Person(KimonFamilyMember m) => new(m.DisplayName, m.CustomerId, m.BirthDate);
}
