/*
 * Holds one report's span, profile name, purpose labels, per-purpose blocks and day-by-purpose
 * score grid.
 */
namespace KimonPro.Application.Operations;

public sealed record KimonTakujitsuReportContent(
    DateOnly From,
    DateOnly To,
    int Days,
    string ProfileName,
    IReadOnlyList<string> PurposeLabels,
    IReadOnlyList<KimonTakujitsuPurposeBlock> Blocks,
    IReadOnlyList<KimonTakujitsuMatrixRow> Matrix);
