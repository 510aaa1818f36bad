/*
 * Computes a year RikkouBoard and a month RikkouBoard for a JST moment, both under the same
 * profile.
 */
using KimonPro.Rulesets;

namespace KimonPro.Core.Services;

/// <summary>立則盤（年・月）を計算する。</summary>
public interface IRikkouBanCalculator
{
    RikkouBoard CalculateYear(DateTime momentJst, KimonProfile profile);

    RikkouBoard CalculateMonth(DateTime momentJst, KimonProfile profile);
}
