/*
 * Follow-up center: finds the moments worth contacting a customer about in the coming months and
 * carries them, one letter per customer, to the PDF. Two kinds of moment are found: a month whose
 * best direction for the customer's purpose differs from the month before, and the customer's
 * birthday. Events fall after the start day and on or before the end day, in date order.
 */
using FortuneKit.Application.Operations;
using KimonPro.Core.Services;

namespace KimonPro.Application.Operations;

/// <summary>連絡のきっかけになる転機1件（日付・区分・見出し・補足）。</summary>
public sealed record KimonFollowUpEvent(DateOnly Date, string Kind, string Title, string Detail);

/// <summary>顧客1名分のフォロー文面の材料。</summary>
public sealed record FollowUpLetterInput(
    string CustomerId,
    string CustomerName,
    string PurposeLabel,
    IReadOnlyList<KimonFollowUpEvent> Events,
    string Greeting,
    string Closing);

/// <summary>フォローセンターPDFの出力依頼。</summary>
public sealed record FollowUpCenterPdfRequest(
    DateOnly Today,
    DateOnly ToDate,
    int Months,
    int TotalCustomerCount,
    IReadOnlyList<FollowUpLetterInput> Letters,
    IReadOnlyList<string> SkippedCustomerNames,
    string Disclaimer,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>フォローセンターPDFの出力結果（文面数・転機数つき）。</summary>
public sealed record FollowUpCenterPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int LetterCount,
    int EventCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>月ごとの最良方位の切替わりと誕生日から転機を拾う。</summary>
public static class KimonFollowUpDetector
{
    public const string DirectionChangeKind = "最良方位の切替わり";
    public const string BirthdayKind = "お誕生日";

    /// <summary>
    /// <paramref name="from"/> の翌日から <paramref name="months"/> か月後の同日までの転機を日付順に返す。
    /// 最良方位は <paramref name="from"/> の属する月を起点に、各月初で前月と比べる。
    /// </summary>
    public static IReadOnlyList<KimonFollowUpEvent> Detect(
        KimonMonthAnalyzer analyzer, string customerId, string displayName, DateOnly? birthDate,
        HoiPurpose purpose, DateOnly from, int months)
    {
        ArgumentNullException.ThrowIfNull(analyzer);
        ArgumentOutOfRangeException.ThrowIfLessThan(months, 1);
        var to = from.AddMonths(months);
        var label = KimonToolLabels.PurposeLabel(purpose);
        var events = new List<KimonFollowUpEvent>();

        var previous = analyzer.Get(from.Year, from.Month).Stat(purpose).Best;
        for (var first = new DateOnly(from.Year, from.Month, 1).AddMonths(1); first <= to; first = first.AddMonths(1))
        {
            var best = analyzer.Get(first.Year, first.Month).Stat(purpose).Best;
            if (best.Palace != previous.Palace)
            {
                events.Add(new KimonFollowUpEvent(first, DirectionChangeKind,
                    $"{label}の最良方位が{previous.DirectionName}から{best.DirectionName}へ",
                    $"{first.Month}月の{best.DirectionName}の平均は{KimonMonthAnalyzer.Avg(best.Average)}点です。"));
            }
            previous = best;
        }

        if (birthDate is { } birth)
        {
            for (var year = from.Year; year <= to.Year; year++)
            {
                // A 29 February birthday is kept on 28 February in common years.
                var day = new DateOnly(year, birth.Month, Math.Min(birth.Day, DateTime.DaysInMonth(year, birth.Month)));
                var age = year - birth.Year;
                if (day <= from || day > to || age < 1) continue;
                events.Add(new KimonFollowUpEvent(day, BirthdayKind, $"{displayName} 様のお誕生日", $"{age}歳を迎えられます。"));
            }
        }

        return events.OrderBy(e => e.Date).ToList();
    }
}

/// <summary>フォロー文面の差し込み。</summary>
public static class KimonFollowUpTexts
{
    /// <summary>テンプレート中の {customerName} を顧客名に置き換える。</summary>
    public static string Fill(string template, string customerName) =>
        (template ?? "").Replace("{customerName}", customerName);
}
