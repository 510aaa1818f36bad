/*
 * Cuts a reading text into headed sections through ReadingTextSections.Split and keeps only what
 * fits the chosen theme. The theme-reading section matches on the theme label, while the
 * direction-navigation and deep-reading sections match on its term. The four general sections pass
 * only for the overall theme, and SplitBlocks supplies the ■-led paragraphs the filters test.
 */
using KimonPro.Application.Readings;

namespace KimonPro.Application.Operations;

/// <summary>鑑定本文の見出しと、その本文</summary>
public sealed record KimonCockpitSection(string Heading, string Body);

/// <summary>
/// 鑑定本文を見出し単位に切り出し、選んだテーマで絞り込む。
/// テーマ別鑑定／方位ナビ／深読み は選んだテーマの部分だけを抜き出す。
/// 盤の概要・全局格・宮別の読み・択日は「総合」のときだけ出す。
/// </summary>
public static class KimonCockpitThemes
{
    /// <summary>コンボに並べるテーマ。表示名と、本文内の対象語</summary>
    public static readonly IReadOnlyList<(string Label, string Term)> Themes =
    [
        ("総合", "総合"),
        ("仕事", "交渉"),
        ("金運", "求財"),
        ("恋愛", "恋愛"),
        ("健康", "健康"),
        ("対人", "交渉"),
        ("移動", "旅行"),
    ];

    public static IReadOnlyList<string> Labels { get; } =
        Themes.Select(t => t.Label).ToList();

    public static IReadOnlyList<KimonCockpitSection> Extract(string readingText, string themeLabel)
    {
        var result = new List<KimonCockpitSection>();
        if (string.IsNullOrWhiteSpace(readingText))
            return result;

        // An unknown or null label matches nothing, so the default tuple has a null Label and the
        // first entry, the overall theme, is used instead.
        var theme = Themes.FirstOrDefault(t => t.Label == themeLabel);
        if (theme.Label is null)
            theme = Themes[0];

        var isOverall = theme.Label == "総合";

        foreach (var (heading, body) in ReadingTextSections.Split(readingText))
        {
            if (string.IsNullOrWhiteSpace(body))
                continue;

            // Strips surrounding whitespace and the lenticular brackets so the switch compares the
            // bare heading name, while the added section keeps the original heading.
            var name = heading.Trim().Trim('\u3010', '\u3011');
            switch (name)
            {
                case "盤の概要":
                case "全局格":
                case "宮別の読み":
                case "択日":
                    if (isOverall)
                        result.Add(new KimonCockpitSection(heading, body));
                    break;

                case "テーマ別鑑定":
                {
                    // 「■テーマ名（」で始まる段落だけを取る
                    var blocks = SplitBlocks(body)
                        .Where(b => b.FirstLine.StartsWith("■" + theme.Label + "（", StringComparison.Ordinal))
                        .Select(b => b.Text)
                        .ToList();
                    // The test uses the label rather than the term, followed by a full-width
                    // opening parenthesis; matching blocks are joined with newlines, and the
                    // section is dropped when none match.
                    if (blocks.Count > 0)
                        result.Add(new KimonCockpitSection(heading, string.Join("\n", blocks)));
                    break;
                }
                // Both half-width and full-width colons after the term are accepted, and because
                // 仕事 and 対人 share the term 交渉, they select the same lines here.
                case "方位ナビ":
                {
                    // 「- 対象語:」で始まる行だけを抜いて見せる
                    var lines = body.Replace("\r\n", "\n").Split('\n')
                        .Where(l => l.TrimStart().StartsWith("- " + theme.Term + ":", StringComparison.Ordinal)
                                 || l.TrimStart().StartsWith("- " + theme.Term + "：", StringComparison.Ordinal))
                        .ToList();
                    if (lines.Count > 0)
                        result.Add(new KimonCockpitSection(heading, string.Join("\n", lines)));
                    break;
                }
                default:
                    // 「～の深読み」は、見出し行に対象語が入っている段落だけ出す
                    if (name.EndsWith("の深読み", StringComparison.Ordinal))
                    {
                        // The term may appear anywhere in a block's first line, so it also counts
                        // when it is part of a longer word.
                        var lines = SplitBlocks(body)
                            .Where(b => b.FirstLine.Contains(theme.Term, StringComparison.Ordinal))
                            .Select(b => b.Text)
                            .ToList();
                        if (lines.Count > 0)
                            result.Add(new KimonCockpitSection(heading, string.Join("\n", lines)));
                    }
                    break;
            }
        }

        return result;
    }

    /// <summary>行頭「■」で始まる段落に切る。最初の見出し行と、前後の空白を除いた本文 を返す</summary>
    private static IEnumerable<Block> SplitBlocks(string body)
    {
        // Lines before the first ■ line are dropped, because buffer only collects once firstLine
        // is set, and an indented ■ line counts as body text.
        var lines = body.Replace("\r\n", "\n").Split('\n');

        string? firstLine = null;
        var buffer = new List<string>();

        foreach (var line in lines)
        {
            if (line.StartsWith('■'))
            {
                // A new ■ line closes the previous block, and trimming the joined text removes
                // blank lines left between blocks.
                if (firstLine is not null)
                    yield return new Block(firstLine, string.Join("\n", buffer).Trim());

                firstLine = line.Trim();
                buffer = [line.Trim()];
            }
            else if (firstLine is not null)
            {
                buffer.Add(line);
            }
        }

        // Flushes the last open block, since no later ■ line exists to close it.
        if (firstLine is not null)
            yield return new Block(firstLine, string.Join("\n", buffer).Trim());
    }

    /// <summary>行頭「■」で始まる段落。最初の見出し行と、前後の空白を除いた本文</summary>
    private sealed record Block(string FirstLine, string Text);
}
