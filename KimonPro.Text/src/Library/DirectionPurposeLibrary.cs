/*
 * Holds the 56 readings of the eight directions paired with the seven purposes, built from a
 * direction phrase (its element and what it favours) and a purpose scene. Find matches the
 * "direction|purpose" key exactly; direction names are those of KimonTextKeys.DirectionName.
 */
namespace KimonPro.Text.Library;

/// <summary>方位と目的の組み合わせの読み（8×7＝56通り）。</summary>
public static class DirectionPurposeLibrary
{
    public const string CategoryName = "方位×目的";

    /// <summary>directionName は「北」「北東」など、purposeLabel は目的ラベル。該当がなければ null。</summary>
    public static PremiumReadingEntry? Find(string directionName, string purposeLabel) =>
        Entries.FirstOrDefault(e => e.Key == $"{directionName}|{purposeLabel}");

    private static readonly (string Name, string Nature)[] Directions =
    [
        ("北", "水の気で物事を静かに育てる"),
        ("北東", "土の気で区切りと変化をもたらす"),
        ("東", "木の気で新しい動きを後押しする"),
        ("南東", "木の気で縁と信用を広げる"),
        ("南", "火の気で表に出る力を与える"),
        ("南西", "土の気で地道な努力を支える"),
        ("西", "金の気で楽しみと実りを呼ぶ"),
        ("北西", "金の気で目上の助けと決断を支える"),
    ];

    // 表の static フィールドより後に置き、初期化の順序で表が先に埋まるようにする。
    public static IReadOnlyList<PremiumReadingEntry> Entries { get; } = Build();

    private static List<PremiumReadingEntry> Build()
    {
        var list = new List<PremiumReadingEntry>(Directions.Length * PurposeScenes.All.Length);
        foreach (var d in Directions)
            foreach (var (purpose, scene) in PurposeScenes.All)
                list.Add(new PremiumReadingEntry(CategoryName, $"{d.Name}|{purpose}",
                    $"{purpose}で{d.Name}を使うとき",
                    $"{purpose}の最良方位が{d.Name}のときは、{d.Nature}方位として{scene}に取り入れるとよいでしょう。"));
        return list;
    }
}
