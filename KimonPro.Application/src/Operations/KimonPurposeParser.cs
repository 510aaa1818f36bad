/*
 * Maps a stored purpose label back to a HoiPurpose by checking each purpose in
 * KimonDirectionWheel.Purposes in turn.
 */
using KimonPro.Application.Readings;
using KimonPro.Core.Services;

namespace KimonPro.Application.Operations;

/// <summary>
/// Converts a persisted purpose label back into the enum PDF selectors need.
/// Kept outside UI code so batch/export callers can stay GUI-free.
/// </summary>
public static class KimonPurposeParser
{
    public static HoiPurpose Parse(string? label)
    {
        foreach (var candidate in KimonDirectionWheel.Purposes)
        {
            // The match is exact and case-sensitive after trimming. A null, unknown or differently
            // cased label falls through to General.
            if (string.Equals(KimonTextKeys.Label(candidate), label?.Trim(), StringComparison.Ordinal))
                return candidate;
        }
        return HoiPurpose.General;
    }
}
