/*
 * A calendar contract that gives the four pillars for a JST moment under a day-boundary mode, the
 * current solar term, and the FuTou of a day pillar.
 */
using KimonPro.Core.Domain;

namespace KimonPro.Core.Services;

/// <summary>暦の計算（四柱・節気・符頭）。</summary>
public interface IKimonCalendar
{
    FourPillars GetFourPillars(DateTime momentJst, DayBoundaryMode dayBoundary);

    SolarTermInfo GetSolarTerm(DateTime momentJst);

    GanZhi GetFuTou(GanZhi day);
}
