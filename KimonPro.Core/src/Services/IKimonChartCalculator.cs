/*
 * Builds one KimonChart of the requested BanKind for a JST moment under a profile.
 */
using KimonPro.Core.Domain;
using KimonPro.Rulesets;

namespace KimonPro.Core.Services;

/// <summary>奇門盤を排盤する。</summary>
public interface IKimonChartCalculator
{
    KimonChart Calculate(DateTime momentJst, BanKind kind, KimonProfile profile);
}
