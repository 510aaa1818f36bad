/*
 * Reads the kinds of a premium batch from loose command-line text: the kind names (techo, diff,
 * monthly) separated by commas or spaces. Blank text or "all" means every kind; unknown names are
 * skipped and repeats are kept once, in the order given.
 */
namespace KimonPro.Application.Operations;

public static class PremiumBatchKinds
{
    public static IReadOnlyList<PremiumBatchKind> Parse(string? text)
    {
        var tokens = (text ?? "").Split([',', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (tokens.Length == 0 || tokens.Any(t => t.Equals("all", StringComparison.OrdinalIgnoreCase)))
        {
            return Enum.GetValues<PremiumBatchKind>();
        }
        var kinds = new List<PremiumBatchKind>();
        foreach (var token in tokens)
        {
            PremiumBatchKind? kind = token.ToLowerInvariant() switch
            {
                "techo" => PremiumBatchKind.Techo,
                "diff" => PremiumBatchKind.Diff,
                "monthly" => PremiumBatchKind.Monthly,
                _ => null,
            };
            if (kind is { } k && !kinds.Contains(k)) kinds.Add(k);
        }
        return kinds;
    }
}
