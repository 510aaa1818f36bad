/*
 * Builds one SVG string for the divination board: a title line above a 3×3 grid of square cells.
 * The row and column of each cell come from PalaceGeography.GridPosition. The centre palace gets a
 * shaded summary cell from DrawCenter, and every other palace gets a detailed cell from
 * DrawPalace; both append to the same StringBuilder in turn. Optional scores add a rating word and
 * a signed number only to the palaces present in the dictionary. Numbers go through F and labels
 * through Esc, so the output does not depend on the current culture.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Presentation.Models;

namespace KimonPro.Presentation.ViewModels;

/// <summary>
/// 立向星学の盤面(3×3+中央)を、PDFと印刷の両方で使う単一の SVG文字列として組み立てる。
/// どちらの出力経路でも同じ盤面デザインになる（PDFと印刷の見た目を一致させる、読みやすさ向上）。
/// </summary>
public static class RikkouSvgBuilder
{
    private const string Ink = "#1A1410", Sub = "#555555", Line = "#CCCCCC";
    private const string Shade = "#EFEFEF"; // 中五宮の帯(白背景での帯代替)
    private const string Accent = "#1F2A30", White = "#FFFFFF";
    private static readonly string[] KyuseiNames = { "一白", "二黒", "三碧", "四緑", "五黄", "六白", "七赤", "八白", "九紫" };
    private static readonly string[] Numerals = { "一", "二", "三", "四", "五", "六", "七", "八", "九" };
    private const string StemKanji = "甲乙丙丁戊己庚辛壬癸";

    /// <summary>
    /// 縦向き3×3+中央の盤面SVGを生成する。
    /// <paramref name="scores"/> に渡された宮(キー)には評価語(吉/平/凶)と
    /// 言葉吉凶スコアを追加描画する。null や空なら評価表示なしの盤面。
    /// </summary>
    public static string BoardSvg(RikkouBoard board, string title,
        IReadOnlyDictionary<Palace, int>? scores)
    {
        // Width is 2×14 + 3×190 = 598 and height is 46 + 570 + 14 = 630. The top margin of 46
        // leaves room for the title, whose baseline is at y 22.
        const double cell = 190, pad = 14, top = 46;
        var w = pad * 2 + cell * 3;
        var h = top + cell * 3 + pad;
        var chart = board.Chart;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(w)} {F(h)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(w)}' height='{F(h)}' fill='{White}'/>");
        sb.Append($"<text x='{F(pad)}' y='22' font-size='15' font-weight='bold' fill='{Ink}'>{Esc(title)}</text>");
        foreach (var (p, pos) in PalaceGeography.GridPosition)
        {
            var (row, col) = pos;
            // For example, row 1 and column 2 give x = 14 + 380 = 394 and y = 46 + 190 = 236.
            double x = pad + col * cell, y = top + row * cell;
            if (p == Palace.Chu5)
                DrawCenter(sb, x, y, cell, board);
            else
                DrawPalace(sb, x, y, cell, board, p, scores);
        }
        sb.Append("</svg>");
        return sb.ToString();
    }

    private static void DrawPalace(StringBuilder sb, double x, double y, double cell, RikkouBoard board,
        Palace p, IReadOnlyDictionary<Palace, int>? scores)
    {
        var chart = board.Chart;
        // A palace that holds ZhiFu or ZhiShi gets an accent border 2.4 wide, and the same two
        // checks later add the 符 and 使 markers.
        bool key = chart.ZhiFu.Palace == p || chart.ZhiShi.Palace == p;
        sb.Append($"<rect x='{F(x)}' y='{F(y)}' width='{F(cell)}' height='{F(cell)}' fill='{White}' stroke='{(key ? Accent : Line)}' stroke-width='{(key ? "2.4" : "1")}'/>");
        sb.Append($"<text x='{F(x + 8)}' y='{F(y + 16)}' font-size='10' fill='{Sub}'>{Esc(PalaceGeography.NameOf(p))}-{Esc(PalaceGeography.DirectionOf(p))}</text>");
        sb.Append($"<text x='{F(x + cell - 8)}' y='{F(y + 16)}' text-anchor='end' font-size='11' fill='{Sub}'>{Esc(DeityName(chart.Deities[p]))}</text>");
        // 禽 is appended to the star when ChinYadorePalace is this palace.
        var star = StarName(chart.Stars[p]) + (chart.ChinYadorePalace == p ? "禽" : "");
        // TianPan holds a sequence of stems per palace, joined with a hyphen, so two stems read
        // like 甲-乙.
        var stem = string.Join("-", chart.TianPan[p].Select(StemOf));
        sb.Append($"<text x='{F(x + cell / 2)}' y='{F(y + cell / 2 - 14)}' text-anchor='middle' font-size='17' font-weight='bold' fill='{Ink}'>{Esc(star)}-{Esc(stem)}</text>");
        sb.Append($"<text x='{F(x + cell / 2)}' y='{F(y + cell / 2 + 12)}' text-anchor='middle' font-size='14' fill='{Ink}'>{Esc(DoorName(chart.Doors[p]))}-{Esc(StemOf(chart.DiPan[p]))}</text>");
        // Kyusei values are 1-based: a value of 1 picks 一白, and a value of 0 or above 9 would fall
        // outside the array.
        sb.Append($"<text x='{F(x + 8)}' y='{F(y + cell - 10)}' font-size='11' fill='{Sub}'>{Esc(KyuseiNames[board.Kyusei[p] - 1])}</text>");
        var keys = new List<string>();
        if (chart.ZhiFu.Palace == p) keys.Add("符");
        if (chart.ZhiShi.Palace == p) keys.Add("使");
        if (keys.Count > 0)
            sb.Append($"<text x='{F(x + 8)}' y='{F(y + cell - 28)}' font-size='12' font-weight='bold' fill='{Accent}'>{Esc(string.Join(" ", keys))}</text>");
        // No rating is drawn when scores is null or does not contain this palace.
        if (scores != null && scores.TryGetValue(p, out var score))
        {
            var lv = RikkouLevel(score);
            sb.Append($"<text x='{F(x + cell - 8)}' y='{F(y + cell - 28)}' text-anchor='end' font-size='13' font-weight='bold' fill='{Accent}'>{Esc(lv)}</text>");
            // The format string gives +5 for 5, -3 for -3 and 0 for zero.
            sb.Append($"<text x='{F(x + cell - 8)}' y='{F(y + cell - 10)}' text-anchor='end' font-size='11' fill='{Sub}'>{score.ToString("+0;-0;0", System.Globalization.CultureInfo.InvariantCulture)}</text>");
        }
    }

    private static void DrawCenter(StringBuilder sb, double x, double y, double cell, RikkouBoard board)
    {
        var chart = board.Chart;
        sb.Append($"<rect x='{F(x)}' y='{F(y)}' width='{F(cell)}' height='{F(cell)}' fill='{Shade}' stroke='{Accent}' stroke-width='1.4'/>");
        sb.Append($"<text x='{F(x + 8)}' y='{F(y + 16)}' font-size='10' fill='{Sub}'>中五宮</text>");
        // Any Yuan other than Upper or Middle is shown as 下元.
        var yuan = chart.Yuan switch { Yuan.Upper => "上元", Yuan.Middle => "中元", _ => "下元" };
        // JuNumber indexes Numerals from 1, so 3 shows as 陰三局, and the 陰 prefix is always drawn.
        sb.Append($"<text x='{F(x + cell / 2)}' y='{F(y + cell / 2 - 22)}' text-anchor='middle' font-size='15' font-weight='bold' fill='{Ink}'>陰{Numerals[chart.JuNumber - 1]}局-{yuan}</text>");
        sb.Append($"<text x='{F(x + cell / 2)}' y='{F(y + cell / 2 + 2)}' text-anchor='middle' font-size='12' fill='{Ink}'>旬首{Esc(StemOf(chart.XunshuGi))} 中宮{Esc(KyuseiNames[board.CenterKyusei - 1])}</text>");
        sb.Append($"<text x='{F(x + cell / 2)}' y='{F(y + cell / 2 + 24)}' text-anchor='middle' font-size='9' fill='{Sub}'>地盤干-{Esc(StemOf(chart.DiPan[Palace.Chu5]))}</text>");
    }

    /// <summary>言葉吉凶スコアの評価語。4以上=吉 / -3～3=平 / -4以下=凶。</summary>
    public static string RikkouLevel(int score)
        => score switch
        {
            >= 4 => "吉",
            > -4 => "平",
            _ => "凶",
        };

    /// <summary>
    /// The enum value is used directly as an index into the ten-character string, so Stem values
    /// must run 0 to 9 in that order.
    /// </summary>
    private static string StemOf(Stem stem) => StemKanji[(int)stem].ToString();

    /// <summary>
    /// The discard arm catches whatever value is left, so an unlisted Deity shows 九天; StarName and
    /// DoorName fall back to 天英 and 開門 the same way.
    /// </summary>
    private static string DeityName(Deity d) => d switch
    {
        Deity.Chifu => "直符", Deity.Tota => "騰蛇", Deity.Taion => "太陰", Deity.Rikugo => "六合",
        Deity.Byakko => "白虎", Deity.Genbu => "玄武", Deity.Kyuchi => "九地", _ => "九天"
    };
    private static string StarName(Star s) => s switch
    {
        Star.Tenpo => "天蓬", Star.Tenzei => "天芮", Star.Tensho => "天冲", Star.Tenpu => "天輔",
        Star.Tenkin => "天禽", Star.Tenshin => "天心", Star.Tenchu => "天柱", Star.Tennin => "天任", _ => "天英"
    };
    private static string DoorName(Door d) => d switch
    {
        Door.Kyu => "休門", Door.Sei => "生門", Door.Sho => "傷門", Door.To => "杜門",
        Door.Kei => "景門", Door.Shi => "死門", Door.Kyo => "驚門", _ => "開門"
    };

    /// <summary>
    /// Uses invariant culture and at most two decimals, so 190 becomes "190" and 2.4 becomes "2.4",
    /// always with a period as the separator.
    /// </summary>
    private static string F(double v) => v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// &amp; is replaced first so the ampersands added by &amp;lt; and &amp;gt; are not escaped
    /// again, and null becomes an empty string.
    /// </summary>
    private static string Esc(string s) => (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
}
