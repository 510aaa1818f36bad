/*
 * Holds the 100 readings of a heaven-plate stem over an earth-plate stem. Each body is one
 * sentence chosen by the five-element relation of the two stems (比和, 生, 剋 in either direction).
 * Find matches the "heaven|earth" key of two single stem kanji exactly.
 */
using KimonPro.Core.Domain;
using KimonPro.Core.Services;

namespace KimonPro.Text.Library;

/// <summary>十干剋応の読み（天盤干×地盤干＝100通り）。</summary>
public static class JikkanKokuoLibrary
{
    public const string CategoryName = "十干剋応";

    public static IReadOnlyList<PremiumReadingEntry> Entries { get; } = Build();

    /// <summary>heavenKanji・earthKanji はそれぞれ一文字の干（「甲」など）。該当がなければ null。</summary>
    public static PremiumReadingEntry? Find(string heavenKanji, string earthKanji) =>
        Entries.FirstOrDefault(e => e.Key == $"{heavenKanji}|{earthKanji}");

    // 五行は 木火土金水 の順。干 i の五行は i / 2。
    private const string Elements = "木火土金水";

    private static List<PremiumReadingEntry> Build()
    {
        var list = new List<PremiumReadingEntry>(100);
        for (var h = 0; h < 10; h++)
            for (var e = 0; e < 10; e++)
            {
                var (hs, es) = (((Stem)h).ToKanji(), ((Stem)e).ToKanji());
                var (he, ee) = (h / 2, e / 2);
                var (hx, ex) = ($"天盤の{hs}（{Elements[he]}）", $"地盤の{es}（{Elements[ee]}）");
                // 相生は木→火→土→金→水→木、相剋は木→土→水→火→金→木（二つ先）。
                var body = ((ee - he + 5) % 5) switch
                {
                    0 => $"{hx}と{ex}は同じ五行で重なり、物事が足踏みしやすいので焦らず時機を待つのがよいでしょう。",
                    1 => $"{hx}が{ex}を生むため、上からの助けが下へ届き、物事が穏やかに進みやすい組み合わせです。",
                    4 => $"{ex}が{hx}を生むため、足元の支えを受けて力を伸ばしやすい組み合わせです。",
                    2 => $"{hx}が{ex}を剋すため、勢いで押し切れる反面、周りに無理をかけないよう注意が要ります。",
                    _ => $"{ex}が{hx}を剋すため、思うように動きにくく、守りを固めて進むのが無難です。",
                };
                list.Add(new PremiumReadingEntry(CategoryName, $"{hs}|{es}", $"天盤{hs}・地盤{es}の剋応", body));
            }
        return list;
    }
}
