/*
 * Request and result of writing appointments to an iCalendar (.ics) file: the appointments, the
 * first day and the number of days to cover, and the folder to write to.
 */
using FortuneKit.Application.Practice;

namespace KimonPro.Application.Operations;

/// <summary>予約のカレンダー書き出し依頼（FromDate から Days 日分）。</summary>
public sealed record IcsExportRequest(
    IReadOnlyList<AppointmentDto> Appointments,
    DateOnly FromDate,
    int Days,
    string OutputDirectory);

/// <summary>カレンダー書き出しの結果（書き出した予定の件数つき）。</summary>
public sealed record IcsExportResult(
    string OutputPath,
    long BytesWritten,
    int EventCount,
    DateTimeOffset CreatedAt,
    string Message);
