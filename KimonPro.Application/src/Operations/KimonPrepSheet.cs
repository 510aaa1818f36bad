/*
 * Preparation sheet: one page per appointment of the day, combining the cockpit digest of the chart
 * at the appointment time with what is known of the customer (the last reading, the last session
 * note and the turning points of the next three months). A name shared by several customers is not
 * guessed at: the sheet states why no history is shown.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

/// <summary>予約1件分の準備シートの材料。</summary>
public sealed record PrepSheetAppointmentInput(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    string Theme,
    string Status,
    string Memo,
    KimonCockpitSnapshot? Snapshot,
    string? LastReadingSummary,
    string? LastCockpitNoteSummary,
    IReadOnlyList<KimonFollowUpEvent> RecentChanges,
    string? UnmatchedReason);

/// <summary>鑑定準備シートPDFの出力依頼。</summary>
public sealed record PrepSheetPdfRequest(
    DateOnly TargetDate,
    IReadOnlyList<PrepSheetAppointmentInput> Appointments,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>鑑定準備シートPDFの出力結果。</summary>
public sealed record PrepSheetPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>予約1件から準備シートの材料を組み立てる。</summary>
public static class KimonPrepSheetContentBuilder
{
    /// <summary>転機を拾う月数。</summary>
    public const int FollowUpMonths = 3;

    /// <summary>メモ要約の最大文字数。</summary>
    public const int NoteSummaryLength = 120;

    /// <summary>
    /// Used as the sheet's unmatched reason whenever duplicateNameOnTheDay is true, even when a
    /// customer lookup was supplied.
    /// </summary>
    public const string DuplicateNameReason =
        "同じお名前の顧客が複数登録されているため、顧客情報を特定できませんでした。顧客管理でお名前を確認してください。";

    /// <summary>予約名で一意に見つかった顧客。</summary>
    public sealed record CustomerLookup(string CustomerId, string DisplayName, DateOnly? BirthDate, string? LastReadingTheme);

    /// <summary>
    /// The chart digest is built for every appointment, while the last reading, the last note and
    /// the turning points appear only for a uniquely matched customer. A null customer without a
    /// duplicate name gives no history and no reason text.
    /// </summary>
    public static PrepSheetAppointmentInput Build(
        AppointmentDto appointment,
        CustomerLookup? customer,
        DateOnly targetDate,
        ReadingSessionDto? lastSession,
        CockpitNoteEntry? lastNote,
        KimonReadingComposer composer,
        KimonMonthAnalyzer analyzer,
        KimonProfile profile,
        bool duplicateNameOnTheDay)
    {
        ArgumentNullException.ThrowIfNull(appointment);
        // The purpose comes from the customer's last reading theme when one is present, otherwise
        // from the appointment's own theme.
        var purpose = KimonPurposeParser.Parse(customer?.LastReadingTheme ?? appointment.Theme);
        var snapshot = TrySnapshot(appointment, customer, purpose, composer, profile);

        // History is shown only for a customer matched by a unique name.
        var known = customer is not null && !duplicateNameOnTheDay;
        // Turning points cover the three months after the target day; an unmatched appointment
        // gets an empty list.
        var changes = known
            ? KimonFollowUpDetector.Detect(analyzer, customer!.CustomerId, customer.DisplayName, customer.BirthDate, purpose, targetDate, FollowUpMonths)
            : [];
        // Shows the session date in local time and its theme, or a fixed "theme not set" text when
        // the theme is blank.
        string? reading = known && lastSession is not null
            ? $"{lastSession.CreatedAt.ToLocalTime():yyyy年M月d日}　{(string.IsNullOrWhiteSpace(lastSession.Theme) ? "テーマ未設定" : lastSession.Theme)}"
            : null;
        // The note line pairs its local save date with the flattened, shortened note text.
        string? note = known && lastNote is not null ? $"{lastNote.SavedAt.ToLocalTime():yyyy/M/d}　{Shorten(lastNote.Text)}" : null;

        return new PrepSheetAppointmentInput(
            appointment.CustomerName, appointment.ScheduledAt, appointment.Theme, appointment.Status, appointment.Memo,
            snapshot, reading, note, changes, duplicateNameOnTheDay ? DuplicateNameReason : null);
    }

    /// <summary>予約時刻の時盤のダイジェスト。暦の範囲外などで盤を作れないときは null。</summary>
    private static KimonCockpitSnapshot? TrySnapshot(AppointmentDto appointment, CustomerLookup? customer,
        Core.Services.HoiPurpose purpose, KimonReadingComposer composer, KimonProfile profile)
    {
        try
        {
            // The hour board is composed at the scheduled time converted to the machine's local
            // time zone.
            var doc = composer.Compose(new KimonReadingRequest(
                appointment.CustomerName, customer?.CustomerId, appointment.ScheduledAt.LocalDateTime, BanKind.Toki, profile, purpose));
            return KimonCockpitSnapshotBuilder.Build(doc);
        }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException)
        {
            // Only these two exception types turn into a missing digest; any other failure
            // propagates out of Build.
            return null;
        }
    }

    /// <summary>改行を詰めて先頭だけを残す。</summary>
    private static string Shorten(string text)
    {
        // Lines are split on CR and LF, trimmed, emptied lines dropped and the rest joined with
        // single spaces. For example, "a\r\n\r\n b " becomes "a b"; spaces and tabs inside a line
        // are kept.
        var flat = string.Join(" ", (text ?? "").Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        // Text over 120 characters is cut to 120 and gets an ellipsis, so a 150-character note
        // yields 121 characters.
        return flat.Length <= NoteSummaryLength ? flat : flat[..NoteSummaryLength] + "…";
    }
}
