/*
 * Searches a date range for favourable days and one day for favourable hour slots, each chosen by
 * purpose under a profile.
 */
using KimonPro.Core.Domain;
using KimonPro.Rulesets;

namespace KimonPro.Core.Services;

/// <summary>吉日・吉時を探索する。</summary>
public interface ITakujitsuScanner
{
    IReadOnlyList<TakujitsuCandidate> ScanDays(DateOnly from, DateOnly to, HoiPurpose purpose, KimonProfile profile);

    IReadOnlyList<HoiTimeSlot> ScanHours(DateOnly day, HoiPurpose purpose, KimonProfile profile);
}
