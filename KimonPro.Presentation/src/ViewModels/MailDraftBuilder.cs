/*
 * Turns a reading's text into an e-mail draft sized to a character target. Split cuts each section
 * into marker-led pieces and ranks them with PriorityOf for the chosen category. Build then adds
 * pieces, best rank first, until the target is reached, and can trim pieces at the last 。 so the
 * result stays under the upper bound. Compose is re-run after every change to measure the real
 * length, headings and blank lines included. The chosen pieces are keyed by their original
 * position, so the draft keeps the reading's order whatever order they were picked in.
 */
using System.Text;
using KimonPro.Application.Readings;

namespace KimonPro.Presentation.ViewModels;

/// <summary>
/// メール下書きに含める鑑定本文の章を、分野プリセットで絞ったうえで文字数目標に合わせて選び直す。
/// 純粋関数だけで出来ている。
/// </summary>
public static class MailDraftBuilder
{
    /// <summary>目標文字数からのゆとり（±）。</summary>
    public const double Tolerance = 0.15;

    /// <summary>分野プリセット。テーマ別鑑定からは 1 章だけを残す。</summary>
    public sealed record CategoryOption(string Id, string Label, string ThemeLabel, string PurposeLabel);

    /// <summary>
    /// The first entry is the fallback for every failed lookup, so general must stay at index 0.
    /// </summary>
    public static readonly IReadOnlyList<CategoryOption> Categories = new[]
    {
        new CategoryOption("general", "総合",       "総合", "総合"),
        new CategoryOption("love",    "恋愛・結婚", "恋愛", "恋愛"),
        new CategoryOption("work",    "仕事・転職", "仕事", "交渉"),
        new CategoryOption("health",  "健康",       "健康", "健康"),
        new CategoryOption("money",   "金運",       "金運", "求財"),
    };

    /// <summary>Id から分野を解決する。不明な Id は総合に倒す。</summary>
    public static CategoryOption ResolveCategory(string categoryId)
        => Categories.FirstOrDefault(c => c.Id == categoryId) ?? Categories[0];

    /// <summary>
    /// カテゴリ ComboBox の Text（編集可能）から分野を決める。Id ("love") の一致 →
    /// ラベル ("恋愛・結婚") / テーマ見出しラベル ("恋愛") の部分一致 → 「結婚」「転職」 → 総合の順で探す。
    /// </summary>
    public static CategoryOption ResolveCategoryFromLoose(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return Categories[0];
        var t = text.Trim();

        // Precedence is an Id match ignoring case, then a label match either way round, then
        // general. For example, "LOVE" hits the Id step, and "仕事の運勢" contains the theme label
        // "仕事", so it resolves to work.
        var exact = Categories.FirstOrDefault(c => c.Id.Equals(t, StringComparison.OrdinalIgnoreCase));
        if (exact is not null) return exact;

        var loose = Categories.FirstOrDefault(c =>
            c.Label.Contains(t, StringComparison.Ordinal) || t.Contains(c.Label, StringComparison.Ordinal) ||
            c.ThemeLabel.Contains(t, StringComparison.Ordinal) || t.Contains(c.ThemeLabel, StringComparison.Ordinal));
        if (loose is not null) return loose;

        return t switch
        {
            "結婚" => Categories.First(c => c.Id == "love"),
            "転職" => Categories.First(c => c.Id == "work"),
            _ => Categories[0],
        };
    }

    /// <summary>鑑定本文とカテゴリから構成済みのメール下書きを作る。</summary>
    /// <param name="readingText">校正でレイアウトを入れた鑑定本文</param>
    /// <param name="categoryId"><see cref="Categories"/> の Id</param>
    /// <param name="targetChars">目標文字数。下限・上限は <see cref="Tolerance"/> から決まる</param>
    public static MailDraftResult Build(string? readingText, string categoryId, int targetChars)
    {
        var category = ResolveCategory(categoryId);
        // Targets below 200 are raised to 200. At 200, the bounds come out as 170 and 230.
        targetChars = Math.Max(200, targetChars);
        var lower = (int)Math.Floor(targetChars * (1 - Tolerance));
        var upper = (int)Math.Ceiling(targetChars * (1 + Tolerance));

        var units = Split(readingText ?? "", category);

        // まず優先度の高いまとまりから、目標文字数に届くまで足す。
        var chosen = new SortedDictionary<int, Unit>();
        // The order is rank first, then original position. The loop stops as soon as the draft
        // reaches the target, not just the lower bound.
        foreach (var u in units.OrderBy(u => u.Priority).ThenBy(u => u.Order))
        {
            if (Compose(chosen.Values).Length >= targetChars) break;
            chosen[u.Order] = u;
            // A piece that pushes the draft past upper is dropped, and the loop goes on, so a
            // later and shorter piece can still fit.
            if (Compose(chosen.Values).Length > upper)
            {
                chosen.Remove(u.Order);
                // This case only arises for the first piece tried. It is then trimmed rather than
                // leaving the draft empty, and nothing more is added.
                if (chosen.Count == 0)
                {
                    // 最優先の 1 まとまり自体が上限を超えるときは、文の途中で切らず文単位まで詰める。
                    var truncated = Truncate(u, upper);
                    chosen[u.Order] = truncated;
                    break;
                }
            }
        }

        // 足りないときは優先度の低い残りのまとまりを足す。句点で切って収める。
        if (Compose(chosen.Values).Length < lower)
        {
            foreach (var rest in units.Where(u => !chosen.ContainsKey(u.Order))
                                      .OrderBy(u => u.Priority).ThenBy(u => u.Order))
            {
                // The 3 covers the worst-case separators, which are a blank line before a new
                // heading plus the newline after it. For example, upper 230, current length 150
                // and a 4-character heading leave 230-150-4-3 = 73.
                var allowed = upper - Compose(chosen.Values).Length - rest.Heading.Length - 3;
                // Fewer than 30 free characters ends filling, because every remaining piece would
                // be cut too short to be worth adding.
                if (allowed < 30) break;

                var text = rest.Text.Length <= allowed ? rest.Text : rest.Text[..allowed];
                var sentenceEnd = text.LastIndexOf('。');
                // The cut goes back to the last 。 only when the piece was actually shortened. If
                // the slice has no 。, the raw slice is kept mid-sentence.
                if (rest.Text.Length > allowed)
                {
                    text = sentenceEnd >= 0 ? text[..(sentenceEnd + 1)] : text;
                }
                chosen[rest.Order] = rest with { Text = text };

                // An overflowing piece is withdrawn and the next one is tried. Filling stops once
                // lower is reached.
                if (Compose(chosen.Values).Length > upper)
                {
                    chosen.Remove(rest.Order);
                }
                else if (Compose(chosen.Values).Length >= lower)
                {
                    break;
                }
            }
        }

        var draft = Compose(chosen.Values);
        return new MailDraftResult(
            Text: draft,
            CharCount: draft.Length,
            TargetChars: targetChars,
            LowerBound: lower,
            UpperBound: upper,
            UsedHeadings: chosen.Values.Select(u => u.Heading).Distinct().ToList());
    }

    /// <summary>選んだまとまりを、見出し（【】）の続きなら空行なしで、見出しが変わるたびに空行を 1 行挟んで並べる。</summary>
    internal static string Compose(IEnumerable<Unit> units)
    {
        // Example: two pieces under 【盤の概要】 and one under 【択日】 give "【盤の概要】\nA\nB\n\n【択日】\nC". The
        // first heading has no blank line before it.
        var sb = new StringBuilder();
        string? lastHeading = null;
        foreach (var u in units)
        {
            if (u.Heading != lastHeading)
            {
                if (sb.Length > 0) sb.Append("\n\n");
                sb.Append(u.Heading).Append('\n');
                lastHeading = u.Heading;
            }
            else
            {
                sb.Append('\n');
            }
            sb.Append(u.Text);
        }
        return sb.ToString();
    }

    private static Unit Truncate(Unit unit, int upperBound)
    {
        // The 1 is the newline after the heading. The floor of 20 keeps some text even when a long
        // heading leaves less room, so the result can still pass upperBound.
        var allowed = Math.Max(20, upperBound - unit.Heading.Length - 1);
        if (unit.Text.Length <= allowed) return unit;
        var cut = unit.Text[..allowed];
        // With no 。 in the allowed span, the text is cut hard at allowed characters.
        var end = cut.LastIndexOf('。');
        return unit with { Text = end >= 0 ? cut[..(end + 1)] : cut };
    }

    /// <summary>鑑定本文を、レイアウトの入ったまとまり（項目・吉日ごと）に分ける。見出しは【】付き、出現順を保つ。</summary>
    internal static List<Unit> Split(string readingText, CategoryOption category)
    {
        var units = new List<Unit>();
        // Order runs across all sections, not per section. It is the sort key that restores
        // reading order in Build.
        var order = 0;
        foreach (var (headingName, bodyText) in ReadingTextSections.Split(readingText))
        {
            if (string.IsNullOrWhiteSpace(bodyText)) continue;

            // Only the priority lookup uses the bare name. The Unit keeps the heading exactly as
            // received, since Compose prints it.
            var name = headingName.Trim().Trim('【', '】');
            foreach (var piece in Pieces(bodyText))
            {
                units.Add(new Unit(order++, headingName, piece, PriorityOf(name, piece, category)));
            }
        }
        return units;
    }

    /// <summary>本文を、行頭の ■ / "- " のまとまりに分ける（最初のマーカーより前の行は先頭に残す）。</summary>
    private static IEnumerable<string> Pieces(string body)
    {
        // CRLF is normalised first, so a stray '\r' can't hide a marker at the start of a line.
        var lines = body.Replace("\r\n", "\n").Split('\n');
        var current = new StringBuilder();
        var any = false;
        foreach (var raw in lines)
        {
            var line = raw.TrimEnd();
            var starts = line.StartsWith('■') || line.StartsWith("- ", StringComparison.Ordinal);
            if (starts && current.Length > 0)
            {
                yield return current.ToString().Trim();
                current.Clear();
            }
            if (starts) any = true;
            // Blank lines before the first content are skipped. Blank lines inside a piece are
            // kept, and the final Trim removes them at the ends.
            if (line.Length > 0 || current.Length > 0)
            {
                current.Append(line).Append('\n');
            }
        }
        // A body with no marker lines comes back as one piece. Text before the first marker
        // becomes its own piece.
        if (current.Length > 0) yield return current.ToString().Trim();
    }

    /// <summary>
    /// 見出しごとの優先度。小さいほど先に選ぶ。
    /// テーマ別鑑定は分野の章だけを残し、深読みも分野に合うまとまりを先に、方位ナビも
    /// その目的の行を先に出す。それ以外の見出しと分野外の行は後回し（足りないときだけ足す）。
    /// </summary>
    private static int PriorityOf(string headingName, string piece, CategoryOption category)
    {
        if (headingName == "テーマ別鑑定")
        {
            // Example: for love, a piece must start with "■恋愛（" to rank 0. The other theme pieces
            // rank 7, so they are used only as filler.
            return piece.StartsWith("■" + category.ThemeLabel + "（", StringComparison.Ordinal) ? 0 : 7;
        }
        if (headingName.EndsWith("の深読み", StringComparison.Ordinal))
        {
            return piece.Contains(category.PurposeLabel, StringComparison.Ordinal) ? 1 : 6;
        }
        if (headingName == "方位ナビ")
        {
            // Both ASCII and full-width colons are accepted. For work, "- 交渉:" ranks 2.
            var matched = piece.StartsWith("- " + category.PurposeLabel + ":", StringComparison.Ordinal)
                       || piece.StartsWith("- " + category.PurposeLabel + "：", StringComparison.Ordinal);
            return matched ? 2 : 8;
        }
        return headingName switch
        {
            "盤の概要" => 3,
            "全局格"  => 4,
            "宮別の読み" => 5,
            "択日" => 9,
            _ => 10,
        };
    }

    /// <summary>選んだまとまりの並びと、文字数の判定。</summary>
    public sealed record MailDraftResult(
        string Text,
        int CharCount,
        int TargetChars,
        int LowerBound,
        int UpperBound,
        IReadOnlyList<string> UsedHeadings)
    {
        /// <summary>
        /// This can be false, for example when the reading is too short to reach LowerBound or the
        /// floor in Truncate forces the draft past UpperBound.
        /// </summary>
        public bool WithinBounds => CharCount >= LowerBound && CharCount <= UpperBound;
    }

    internal sealed record Unit(int Order, string Heading, string Text, int Priority);
}
