namespace KimonPro.Application.Operations;

/// <summary>注式プロファイル列。</summary>
public sealed record KimonRulesetColumn(
    string ProfileId,
    string Label,
    bool IsStandard,
    string DunJu,
    string ZhiFu,
    string ZhiShi,
    int DiffPalaceCount,
    IReadOnlyList<string> BestByPurpose,
    int DifferentBestCount);

/// <summary>注式差分の1行。</summary>
public sealed record KimonRulesetPalaceDiff(
    string ProfileLabel,
    string PalaceLabel,
    string Standard,
    string Other);
