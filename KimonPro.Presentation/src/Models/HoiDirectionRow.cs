/*
 * Holds one direction's display row: its palace, names, score, level label and best-direction
 * flag.
 */
using KimonPro.Core.Domain;

namespace KimonPro.Presentation.Models
{
    /// <summary>
    /// Record equality compares all six values, Score and IsBest included.
    /// </summary>
    public sealed record HoiDirectionRow(
        Palace Palace,
        string PalaceName,
        string DirectionName,
        int Score,
        string LevelLabel,
        bool IsBest);
}
