using KimonPro.Core.Services;

namespace KimonPro.Tests;

/// <summary>The master files as the program finds them (resources/ beside the binaries), and the Core services built from them once.</summary>
public static class Masters
{
    public static string Resources => Path.Combine(AppContext.BaseDirectory, "resources");
    public static string SolarTerms => Path.Combine(Resources, "masters", "solar_terms_24_jst_1900_2100.csv");
    public static string Kimon(string file) => Path.Combine(Resources, "kimon", file);
    public static string Kyokusu => Kimon("m_kyokusu_72.csv");
    public static string Xun => Kimon("m_jun.csv");
    public static string JikkanKokuo => Kimon("m_jikkan_kokuo.csv");

    private static readonly Lazy<KimonCalendar> _calendar = new(() => new KimonCalendar(SolarTerms));
    private static readonly Lazy<KimonChartCalculator> _charts = new(() => new KimonChartCalculator(Calendar, Kyokusu, Xun));
    private static readonly Lazy<KimonAnalyzer> _analyzer = new(() => new KimonAnalyzer(JikkanKokuo));

    public static KimonCalendar Calendar => _calendar.Value;
    public static KimonChartCalculator Charts => _charts.Value;
    public static KimonAnalyzer Analyzer => _analyzer.Value;

    private static readonly Lazy<HoiScorer> _scorer = new(() => new HoiScorer(Analyzer, Kimon("m_hoi_score.csv"), Kimon("m_yojin.csv"), Kimon("m_kakkyoku.csv")));
    public static HoiScorer Scorer => _scorer.Value;
}
