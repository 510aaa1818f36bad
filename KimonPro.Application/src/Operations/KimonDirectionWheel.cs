/*
 * Turns a finished reading into a Direction Wheel. Build walks the eight palaces clockwise and,
 * for each one, reads that palace's score from every purpose's section of the reading's HoiNav
 * list. Each spoke's score list is in the same order as Purposes, and the model returns that same
 * Purposes list as its columns, so the two always line up. TotalOf sums one spoke's scores
 * afterwards.
 */
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using System.Collections.Generic;
using System.Linq;
namespace KimonPro.Application.Operations;
/// <summary>
/// One row in the premium KIMON archive — a chapter entry rendered as a
/// (group, label, value, note) tuple. Every field is plain text.
/// </summary>
public sealed record KimonPremiumChapterRow(string Group, string Label, string Value, string Note);

/// <summary>
/// One of the eight spokes of the Direction Wheel archive. Carries the
/// energy score for a single palace under each of the wheel's purposes,
/// in the order of <see cref="KimonDirectionWheel.Purposes"/>.
/// </summary>
public sealed record KimonWheelSpoke(Palace Palace, string PalaceName, string DirectionName,
                                     IReadOnlyList<int> Scores);

/// <summary>
/// The Direction Wheel archive: the columns (the purposes) and the eight
/// spokes. Pure projection over the reading's own all-directions scores.
/// </summary>
public sealed record KimonWheelModel(IReadOnlyList<HoiPurpose> Purposes,
                                     IReadOnlyList<KimonWheelSpoke> Spokes)
{
    /// <summary>
    /// Build always yields eight spokes, so this is true only for a model built some other way.
    /// </summary>
    public bool IsEmpty => Spokes.Count == 0;
}

/// <summary>
/// Direction Wheel archive builder — a clockwise radial sheet of every
/// palace, scored under each of the wheel's purposes. A purpose or palace
/// missing from the reading scores 0.
/// </summary>
public static class KimonDirectionWheel
{
    /// <summary>Archive chapter key.</summary>
    public const string ChapterKey = "direction-wheel";

    /// <summary>The purposes scored on the wheel, in column order.</summary>
    public static readonly IReadOnlyList<HoiPurpose> Purposes =
        Enum.GetValues<HoiPurpose>();

    /// <summary>
    /// Clockwise from 北 — the radial layout of the wheel.
    /// </summary>
    public static readonly IReadOnlyList<Palace> ClockwisePalaces =
        new[] { Palace.Kan1, Palace.Gon8, Palace.Shin3, Palace.Son4,
                Palace.Ri9, Palace.Kon2, Palace.Da7, Palace.Ken6 };

    /// <summary>
    /// HoiNav is searched again for every palace and purpose pair, 8 × 7 lookups in all. If a
    /// purpose has duplicate sections, or a palace has duplicate entries, the first match wins.
    /// </summary>
    public static KimonWheelModel Build(KimonReadingDocument doc)
    {
        var spokes = new List<KimonWheelSpoke>();

        foreach (var palace in ClockwisePalaces)
        {
            var scores = new List<int>();
            foreach (var purpose in Purposes)
            {
                var section = doc.HoiNav.FirstOrDefault(n => n.Purpose == purpose);
                // A missing section and a missing palace entry both give 0, so they look the same
                // as a real score of 0. For example, with no Travel section, every spoke's last
                // score is 0.
                int score = section?.AllDirections.FirstOrDefault(d => d.Palace == palace)?.Score ?? 0;
                // Scores are added in Purposes order, so Scores[0] is always the 総合 score.
                scores.Add(score);
            }
            spokes.Add(new KimonWheelSpoke(
                Palace: palace,
                PalaceName: KimonTextKeys.KanjiName(palace),
                DirectionName: KimonTextKeys.DirectionName(palace),
                Scores: scores));
        }

        return new KimonWheelModel(Purposes, spokes);
    }

    /// <summary>Combined energy of a spoke across all of its scores.</summary>
    public static int TotalOf(KimonWheelSpoke spoke) => spoke.Scores.Sum();
}
