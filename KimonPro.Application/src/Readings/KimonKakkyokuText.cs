/*
 * A positional record holding one pattern's catalog id together with its display texts.
 */
namespace KimonPro.Application.Readings;

public sealed record KimonKakkyokuText(
    string Id,      // "kikun" など PatternCatalog.Id
    string Name,    // 格局名（例：青竜還歸）
    string Kind,    // 吉凶 label（例：吉）
    string Meaning  // 意味
);
