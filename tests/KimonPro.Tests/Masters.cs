/*
 * Builds the core calculation services once per test run, each on first access through a Lazy, and
 * hands them to tests. Charts and Scorer read Calendar and Analyzer through the properties, so the
 * first use of either also builds what it depends on.
 */
using KimonPro.Core.Services;
using KimonPro.Desktop;

namespace KimonPro.Tests;

/// <summary>The Core services built once from the master files where the program finds them (KimonAppPlatform's paths).</summary>
public static class Masters
{
    private static readonly Lazy<KimonCalendar> _calendar = new(() => new KimonCalendar(KimonAppPlatform.SolarTerm24CsvPath));
    private static readonly Lazy<KimonChartCalculator> _charts = new(() => new KimonChartCalculator(Calendar, KimonAppPlatform.KyokusuCsvPath, KimonAppPlatform.XunCsvPath));
    private static readonly Lazy<KimonAnalyzer> _analyzer = new(() => new KimonAnalyzer(KimonAppPlatform.JikkanKokuoCsvPath));

    public static KimonCalendar Calendar => _calendar.Value;
    public static KimonChartCalculator Charts => _charts.Value;
    public static KimonAnalyzer Analyzer => _analyzer.Value;

    private static readonly Lazy<HoiScorer> _scorer = new(() => new HoiScorer(Analyzer,
        KimonAppPlatform.HoiScoreCsvPath, KimonAppPlatform.YojinCsvPath, KimonAppPlatform.KakkyokuCsvPath));
    public static HoiScorer Scorer => _scorer.Value;
}
