// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Text;
using System.Text.RegularExpressions;

namespace FortuneKit.LocalAi;

/// <summary>
/// AI を使わずに日本語の鑑定文を整える。言葉や判断は変えず、次だけを直す:
/// 改行の統一、行末の空白、連続する空白、日本語の間に挟まった空白、日本語の直後の半角の句読点・感嘆符・疑問符（全角にする）、
/// 重なった句読点、ひらがなで終わる本文の行の文末（「。」を補う）、三行以上の空行（一行にする）。
/// 見出し【…】・箇条書き・「項目: 値」の行の形はそのまま残す。最後に締めの一文を一度だけ添える。
/// </summary>
public sealed partial class OfflineTextPolisher(string trailer) : ILocalTextPolisher
{
    private const string Japanese = @"\p{IsHiragana}\p{IsKatakana}\p{IsCJKUnifiedIdeographs}\u3001-\u303Fー々〆！？（）";

    public Task<PolishOutcome> PolishAsync(string text, CancellationToken cancellationToken = default) =>
        Task.FromResult(new PolishOutcome(Polish(text), UsedAi: false));

    private string Polish(string text)
    {
        var lines = (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        var sb = new StringBuilder();
        var blankRun = 0;
        foreach (var raw in lines)
        {
            var line = PolishLine(raw);
            if (line.Length == 0)
            {
                blankRun++;
                continue;
            }

            if (sb.Length > 0)
            {
                sb.Append(blankRun > 0 ? "\n\n" : "\n");
            }

            sb.Append(line);
            blankRun = 0;
        }

        var body = sb.ToString();
        if (trailer.Length > 0 && !body.Contains(trailer, StringComparison.Ordinal))
        {
            body = body.Length == 0 ? trailer : body + "\n\n" + trailer;
        }

        return body;
    }

    private static string PolishLine(string raw)
    {
        var line = SpaceRun().Replace(raw.Replace('\t', ' '), " ").Trim(' ').TrimEnd('\u3000');
        line = SpaceBetweenJapanese().Replace(line, "");
        line = HalfwidthComma().Replace(line, m => new string('、', m.Length));
        line = HalfwidthPeriod().Replace(line, m => new string('。', m.Length));
        line = HalfwidthExclamation().Replace(line, m => new string('！', m.Length));
        line = HalfwidthQuestion().Replace(line, m => new string('？', m.Length));
        line = RepeatedPeriod().Replace(line, "。");
        line = RepeatedComma().Replace(line, "、");
        line = CommaBeforePeriod().Replace(line, "。");
        if (IsBodySentence(line) && HiraganaEnding().IsMatch(line))
        {
            line += "。";
        }

        return line;
    }

    /// <summary>見出し・箇条書き・「項目: 値」の行は文として扱わない。</summary>
    private static bool IsBodySentence(string line) =>
        line.Length > 0
        && "【■□◆◇●○・-*※#>".IndexOf(line[0]) < 0
        && !line.EndsWith('】')
        && !line.Contains(':')
        && !line.Contains('：');

    [GeneratedRegex(" {2,}")]
    private static partial Regex SpaceRun();

    [GeneratedRegex($"(?<=[{Japanese}])[ \u3000]+(?=[{Japanese}])")]
    private static partial Regex SpaceBetweenJapanese();

    [GeneratedRegex($"(?<=[{Japanese}]),+")]
    private static partial Regex HalfwidthComma();

    [GeneratedRegex($@"(?<=[{Japanese}])\.+(?!\d)")]
    private static partial Regex HalfwidthPeriod();

    [GeneratedRegex($"(?<=[{Japanese}])!+")]
    private static partial Regex HalfwidthExclamation();

    [GeneratedRegex($@"(?<=[{Japanese}])\?+")]
    private static partial Regex HalfwidthQuestion();

    [GeneratedRegex("。{2,}")]
    private static partial Regex RepeatedPeriod();

    [GeneratedRegex("、{2,}")]
    private static partial Regex RepeatedComma();

    [GeneratedRegex("、+。|。、+")]
    private static partial Regex CommaBeforePeriod();

    [GeneratedRegex(@"\p{IsHiragana}$")]
    private static partial Regex HiraganaEnding();
}
