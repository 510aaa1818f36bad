/*
 * Purposes for direction scoring, where General is 0 and so the default.
 */
namespace KimonPro.Core.Services;

/// <summary>方位取りの目的。</summary>
public enum HoiPurpose
{
    General,
    Wealth,
    Love,
    Negotiation,
    Health,
    Study,
    Travel,
}
