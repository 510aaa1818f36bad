// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Text;

namespace FortuneKit.LocalAi;

/// <summary>
/// AI を使わずに SNS 投稿の下書きを組み立てる。盤の要約（「項目: 値」を "/" でつないだもの）を箇条書きにし、
/// 導入と結びの一文、種からのハッシュタグを添える。載せてはいけない語（相談者名など）は「〇〇」に置き換え、
/// その語を含むハッシュタグは使わない。全体は 280 文字以内に収める（収まらなければ後ろの項目から省く）。
/// </summary>
public sealed class OfflineSocialPostComposer : ISocialPostGenerator
{
    private const int MaxLength = 280;

    public Task<SocialPostDraft> GenerateAsync(SocialPostInput input, CancellationToken cancellationToken = default) =>
        Task.FromResult(new SocialPostDraft(Compose(input), UsedAi: false));

    private string Compose(SocialPostInput input)
    {
        if (string.IsNullOrWhiteSpace(input.TopicSummary))
        {
            return "まだ鑑定が実行されていません。鑑定を実行すると、その盤の内容から投稿の下書きを作ります。";
        }

        var forbidden = input.ForbiddenTerms.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()).ToList();
        var tags = string.Join(" ", input.HashtagSeeds
            .Select(s => new string(s.Where(c => !char.IsWhiteSpace(c) && c != '#').ToArray()))
            .Where(s => s.Length > 0 && !forbidden.Any(f => s.Contains(f, StringComparison.OrdinalIgnoreCase)))
            .Distinct()
            .Select(s => "#" + s));

        var art = "占い";
        var items = new List<string>();
        foreach (var segment in input.TopicSummary.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var separator = segment.IndexOfAny([':', '：']);
            var key = separator < 0 ? "" : segment[..separator].Trim();
            var value = separator < 0 ? segment : segment[(separator + 1)..].Trim();
            if (key == "占術")
            {
                art = value;
            }
            else if (value.Length > 0)
            {
                items.Add(key.Length > 0 ? $"・{key}: {value}" : "・" + value);
            }
        }

        string text;
        do
        {
            var sb = new StringBuilder();
            sb.Append(art).Append("の盤から、いまの流れを読み解きました。\n");
            foreach (var item in items)
            {
                sb.Append(item).Append('\n');
            }

            sb.Append("ご自身の流れも、ぜひ確かめてみてください。");
            if (tags.Length > 0)
            {
                sb.Append('\n').Append(tags);
            }

            text = sb.ToString();
            foreach (var term in forbidden)
            {
                text = text.Replace(term, "〇〇", StringComparison.OrdinalIgnoreCase);
            }

            if (text.Length <= MaxLength || items.Count == 0)
            {
                break;
            }

            items.RemoveAt(items.Count - 1);
        }
        while (true);

        return text;
    }
}
