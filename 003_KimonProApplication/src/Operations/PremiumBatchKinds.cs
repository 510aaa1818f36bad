/*
 * Reads the kinds of a premium batch from loose command-line text: names separated by commas or
 * spaces, in English or Japanese. Blank text or "all" means every kind; unknown names are skipped
 * and repeats are kept once, in the order given.
 */
namespace KimonPro.Application.Operations;

public static class PremiumBatchKinds
{
    public static IReadOnlyList<PremiumBatchKind> Parse(string? text)
    {
        var tokens = (text ?? "").Split([',', ' ', '、'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (tokens.Length == 0 || tokens.Any(t => t.Equals("all", StringComparison.OrdinalIgnoreCase) || t == "全部"))
        {
            return Enum.GetValues<PremiumBatchKind>();
        }
        var kinds = new List<PremiumBatchKind>();
        foreach (var token in tokens)
        {
            PremiumBatchKind? kind = token.ToLowerInvariant() switch
            {
                "techo" or "手帳" => PremiumBatchKind.Techo,
                "diff" or "差分" => PremiumBatchKind.Diff,
                "monthly" or "month" or "月運" => PremiumBatchKind.Monthly,
                _ => null,
            };
            if (kind is { } k && !kinds.Contains(k)) kinds.Add(k);
        }
        return kinds;
    }
}
