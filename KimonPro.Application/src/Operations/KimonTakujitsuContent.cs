using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

/// <summary>卓日金鏡で 1 日 1 行として表示する日情報。</summary>
public sealed record KimonTakujitsuDayLine(
    int Rank,
    DateOnly Date,
    string Weekday,
    string DunJu,
    int Score);

/// <summary>卓日金鏡の用途別ブロック。</summary>
public sealed record KimonTakujitsuPurposeBlock(
    string PurposeLabel,
    IReadOnlyList<KimonTakujitsuDayLine> Top,
    IReadOnlyList<KimonTakujitsuDayLine> Bottom,
    int Min,
    int Max,
    double Average);

/// <summary>
/// 卓日金鏡の行列ビュー。行は日付・列は用途。
/// </summary>
public sealed record KimonTakujitsuMatrixRow(
    DateOnly Date,
    string Weekday,
    string DunJu,
    IReadOnlyList<int> Scores,
    IReadOnlyList<bool> IsTop);
