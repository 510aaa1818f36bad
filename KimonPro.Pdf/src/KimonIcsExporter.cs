/*
 * Exports appointments to an iCalendar (.ics) file. It checks the output directory and creates it
 * if needed. The builder turns the appointments, start date and day count into file content and an
 * event count. The content is saved under a name that carries the start date, and the result
 * reports the builder's event count.
 */
namespace KimonPro.Pdf;

using System;
using System.IO;
using System.Text;
using KimonPro.Application.Operations;

/// <summary>予約をカレンダー形式（.ics）で書き出す。</summary>
public sealed class KimonIcsExporter : IIcsExporter
{
    public IcsExportResult Export(IcsExportRequest request)
    {
        // A null, empty or whitespace directory is rejected before the directory is created.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException(
                "Output directory is required.",
                nameof(request));
        }
        Directory.CreateDirectory(request.OutputDirectory);
        // The builder returns both the content and the number of events. The exporter reports that
        // number instead of counting the appointments itself.
        var result = IcsCalendarBuilder.Build(request.Appointments, request.FromDate, request.Days);
        // The start date goes into the name as eight digits in year, month, day order, and
        // MakeSafeFileName processes the whole name.
        var path = Path.Combine(request.OutputDirectory,
            FortuneKit.Pdf.PdfReportComponents.MakeSafeFileName($"予約カレンダー_{request.FromDate:yyyyMMdd}_{BizPdf.Stamp}.ics"));
        // BOM なし UTF-8 で書く。
        File.WriteAllText(path, result.Content, new UTF8Encoding(false));
        return new IcsExportResult(path, new FileInfo(path).Length, result.EventCount, DateTimeOffset.Now,
            $"予約{result.EventCount}件をカレンダー形式（.ics）で書き出しました。");
    }
}
