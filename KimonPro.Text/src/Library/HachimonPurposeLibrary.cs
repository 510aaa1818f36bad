/*
 * Holds the 56 readings of the eight doors paired with the seven purposes. Each body is one
 * sentence joined from a door phrase, a purpose scene and the tone that follows the door's
 * classification (吉門, 平門 or 凶門). Find matches the "door|purpose" key exactly.
 */
using KimonPro.Core.Services;

namespace KimonPro.Text.Library;

/// <summary>八門と目的の組み合わせの読み（8×7＝56通り）。</summary>
public static class HachimonPurposeLibrary
{
    public const string CategoryName = "八門×目的";

    /// <summary>doorKey は「休門」などの門名、purposeKey は「求財」などの目的ラベル。該当がなければ null。</summary>
    public static PremiumReadingEntry? Find(string doorKey, string purposeKey) =>
        Entries.FirstOrDefault(e => e.Key == $"{doorKey}|{purposeKey}");

    // 門名, 性質, 吉凶（吉・平・凶）
    private static readonly (string Name, string Nature, string Level)[] Doors =
    [
        ("休門", "休息と人の和を表す", "吉"),
        ("生門", "物事を生み育て財の芽を表す", "吉"),
        ("傷門", "争いや痛手を表す", "凶"),
        ("杜門", "閉ざして身を隠すことを表す", "凶"),
        ("景門", "表に出る華やかさと文書を表す", "平"),
        ("死門", "停滞と物事の終わりを表す", "凶"),
        ("驚門", "驚きや口論を表す", "凶"),
        ("開門", "道が開けて新しく始まる勢いを表す", "吉"),
    ];

    private static readonly Dictionary<string, string> Tone = new()
    {
        ["吉"] = "前向きに動くと実りやすいでしょう",
        ["平"] = "人目に触れる場面を選べば生かせます",
        ["凶"] = "無理をせず慎重に進めるのが無難です",
    };

    // 表の static フィールドより後に置き、初期化の順序で表が先に埋まるようにする。
    public static IReadOnlyList<PremiumReadingEntry> Entries { get; } = Build();

    private static List<PremiumReadingEntry> Build()
    {
        var list = new List<PremiumReadingEntry>(Doors.Length * PurposeScenes.All.Length);
        foreach (var d in Doors)
            foreach (var (purpose, scene) in PurposeScenes.All)
                list.Add(new PremiumReadingEntry(CategoryName, $"{d.Name}|{purpose}",
                    $"{d.Name}×{purpose}の読み",
                    $"{d.Name}は{d.Nature}門なので、{scene}では{Tone[d.Level]}。"));
        return list;
    }
}

/// <summary>目的ラベル（PremiumLibraryKeys.PurposeKey の文字列）とその場面の言い回し。</summary>
internal static class PurposeScenes
{
    public static readonly (string Purpose, string Scene)[] All = new (HoiPurpose Purpose, string Scene)[]
    {
        (HoiPurpose.General, "日々の行動全般"),
        (HoiPurpose.Wealth, "お金や仕事の取引"),
        (HoiPurpose.Love, "出会いや恋の進展"),
        (HoiPurpose.Negotiation, "話し合いや契約"),
        (HoiPurpose.Health, "体調の管理"),
        (HoiPurpose.Study, "勉強や試験"),
        (HoiPurpose.Travel, "移動や旅"),
    }.Select(s => (PremiumLibraryKeys.PurposeKey(s.Purpose), s.Scene)).ToArray();
}
