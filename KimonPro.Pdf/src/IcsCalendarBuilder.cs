/*
 * Builds an iCalendar (RFC 5545) text from appointments. Only appointments whose local date falls
 * in [from, from + days) become events, in time order. Times are written in UTC, each event lasts
 * one hour (appointments carry no end time), text values are escaped, lines end in CRLF and are
 * folded so that no line exceeds 75 octets.
 */
namespace KimonPro.Pdf;

using System.Globalization;
using System.Text;
using FortuneKit.Application.Practice;

/// <summary>
/// Build picks and sorts the appointments, then writes every calendar and event property through
/// Line, which handles all folding and CRLF endings. Text values pass through Escape first and
/// times through Utc. The returned EventCount equals the number of VEVENT blocks written.
/// </summary>
internal static class IcsCalendarBuilder
{
    public sealed record IcsCalendar(string Content, int EventCount);

    // 予約には終了時刻がないため、1件を1時間の予定として書く。
    static readonly TimeSpan EventLength = TimeSpan.FromHours(1);

    public static IcsCalendar Build(IReadOnlyList<AppointmentDto> appointments, DateOnly from, int days)
    {
        // A days value below 1 becomes 1, so 0 or -3 still covers the single day from.
        var to = from.AddDays(Math.Max(days, 1));
        // The filter uses the local calendar date, but DTSTART is written in UTC.
        var selected = appointments
            .Where(a => DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime) is var d && d >= from && d < to)
            .OrderBy(a => a.ScheduledAt)
            .ToList();
        // Taken once, so every event carries the same DTSTAMP.
        var stamp = Utc(DateTimeOffset.UtcNow);
        var sb = new StringBuilder();
        Line(sb, "BEGIN:VCALENDAR");
        Line(sb, "VERSION:2.0");
        Line(sb, "PRODID:-//KimonPro//Appointments//JA");
        Line(sb, "CALSCALE:GREGORIAN");
        Line(sb, "METHOD:PUBLISH");
        Line(sb, "X-WR-CALNAME:" + Escape("鑑定予約"));
        foreach (var a in selected)
        {
            Line(sb, "BEGIN:VEVENT");
            // When AppointmentId is blank, the UID falls back to the start time in Unix seconds.
            Line(sb, "UID:" + Escape((string.IsNullOrWhiteSpace(a.AppointmentId) ? a.ScheduledAt.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture) : a.AppointmentId) + "@kimonpro"));
            Line(sb, "DTSTAMP:" + stamp);
            Line(sb, "DTSTART:" + Utc(a.ScheduledAt));
            Line(sb, "DTEND:" + Utc(a.ScheduledAt + EventLength));
            Line(sb, "SUMMARY:" + Escape($"{a.CustomerName} 様 鑑定" + (string.IsNullOrWhiteSpace(a.Theme) ? "" : $"（{a.Theme}）")));
            var description = $"テーマ：{a.Theme}\n状態：{a.Status}" + (string.IsNullOrWhiteSpace(a.Memo) ? "" : $"\nメモ：{a.Memo}");
            Line(sb, "DESCRIPTION:" + Escape(description));
            Line(sb, "END:VEVENT");
        }
        Line(sb, "END:VCALENDAR");
        return new IcsCalendar(sb.ToString(), selected.Count);
    }

    static string Utc(DateTimeOffset t) => t.UtcDateTime.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);

    // TEXT 値のエスケープ（RFC 5545 3.3.11）
    static string Escape(string text) => (text ?? "")
        .Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,")
        .Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\\n");

    // 75オクテットを超える行は、文字の途中で切らずに CRLF＋空白で折り返す（RFC 5545 3.1）。
    static void Line(StringBuilder sb, string line)
    {
        var octets = 0;
        var limit = 75;
        for (var i = 0; i < line.Length; i++)
        {
            // A surrogate pair is measured and appended as one unit, so a 4-octet character is
            // never split across a fold.
            var len = char.IsHighSurrogate(line[i]) && i + 1 < line.Length ? 2 : 1;
            var size = Encoding.UTF8.GetByteCount(line.AsSpan(i, len));
            // Folding happens before the character that would overflow, so a line of 25
            // three-octet kana fills exactly 75 octets and the 26th starts a continuation line.
            if (octets + size > limit)
            {
                sb.Append("\r\n ");
                octets = 0;
                // The leading space of a continuation line counts as one octet, which leaves 74
                // for its text.
                limit = 74;
            }
            sb.Append(line, i, len);
            octets += size;
            // This skips the low surrogate that was already appended.
            i += len - 1;
        }
        sb.Append("\r\n");
    }
}
