/*
 * Translates HoiPurpose values to Japanese display labels and back, so the UI can bind to strings
 * while the logic works with the enum.
 */
using KimonPro.Core.Services;

namespace KimonPro.Presentation.Models;

/// <summary>方位ナビの目的（HOI 目的）と表示名の対応。</summary>
public static class HoiPurposeCatalog
{
    public static readonly IReadOnlyList<HoiPurpose> All = Enum.GetValues<HoiPurpose>();

    public static IReadOnlyList<string> Labels { get; } = All.Select(Label).ToArray();

    public static string Label(HoiPurpose purpose) => purpose switch
    {
        HoiPurpose.General => "総合",
        HoiPurpose.Wealth => "求財",
        HoiPurpose.Love => "恋愛",
        HoiPurpose.Negotiation => "交渉",
        HoiPurpose.Health => "健康",
        HoiPurpose.Study => "学業",
        HoiPurpose.Travel => "旅行",
        _ => purpose.ToString(),
    };

    /// <summary>
    /// Exact string match over All; for example "求財" gives Wealth, and any unknown label gives
    /// General.
    /// </summary>
    public static HoiPurpose Parse(string label) =>
        All.FirstOrDefault(p => Label(p) == label, HoiPurpose.General);
}
