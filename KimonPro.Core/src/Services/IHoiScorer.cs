/*
 * Scores the directions on a chart for one purpose and returns a HoiScoreBoard.
 */
using KimonPro.Core.Domain;

namespace KimonPro.Core.Services;

/// <summary>盤から目的別に方位を採点する。</summary>
public interface IHoiScorer
{
    HoiScoreBoard Score(KimonChart chart, HoiPurpose purpose);
}
