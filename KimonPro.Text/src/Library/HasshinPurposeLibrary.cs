/*
 * Holds the 56 readings of the eight deities paired with the seven purposes, built like
 * HachimonPurposeLibrary from a deity phrase, a purpose scene and a tone that follows the deity's
 * classification (吉神 or 凶神). Find matches the "deity|purpose" key exactly.
 */
namespace KimonPro.Text.Library;

/// <summary>八神と目的の組み合わせの読み（8×7＝56通り）。</summary>
public static class HasshinPurposeLibrary
{
    public const string CategoryName = "八神×目的";

    /// <summary>deityKey は「直符」などの神名、purposeKey は目的ラベル。該当がなければ null。</summary>
    public static PremiumReadingEntry? Find(string deityKey, string purposeKey) =>
        Entries.FirstOrDefault(e => e.Key == $"{deityKey}|{purposeKey}");

    // 神名, 性質, 吉神なら true
    private static readonly (string Name, string Nature, bool Good)[] Deities =
    [
        ("直符", "八神を率いて守りを与える", true),
        ("螣蛇", "迷いや不安を呼び起こす", false),
        ("太陰", "陰から支えて秘めごとを守る", true),
        ("六合", "人と人を結び仲立ちをする", true),
        ("白虎", "威圧やけがの気配を帯びる", false),
        ("玄武", "ごまかしや盗みの気配を帯びる", false),
        ("九地", "足元を固めて長く守る", true),
        ("九天", "高く昇って勢いを広げる", true),
    ];

    // 表の static フィールドより後に置き、初期化の順序で表が先に埋まるようにする。
    public static IReadOnlyList<PremiumReadingEntry> Entries { get; } = Build();

    private static List<PremiumReadingEntry> Build()
    {
        var list = new List<PremiumReadingEntry>(Deities.Length * PurposeScenes.All.Length);
        foreach (var d in Deities)
            foreach (var (purpose, scene) in PurposeScenes.All)
                list.Add(new PremiumReadingEntry(CategoryName, $"{d.Name}|{purpose}",
                    $"{d.Name}×{purpose}の読み",
                    $"{d.Name}は{d.Nature}神なので、{scene}では"
                    + (d.Good ? "その後押しを素直に受けるとよいでしょう。" : "確認を重ねて用心深く進めてください。")));
        return list;
    }
}
