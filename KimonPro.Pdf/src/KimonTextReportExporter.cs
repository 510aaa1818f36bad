/*
 * Writes a reading text to disk as plain text or as RTF. It checks the output directory and
 * creates it if needed, then builds the content in the chosen format. It saves the result under a
 * file name made from the customer and a stamp, and reports the file's path, size and the time it
 * was written.
 */
namespace KimonPro.Pdf;

using System;
using System.IO;
using System.Text;
using KimonPro.Application.Operations;

/// <summary>鑑定文を Word で開けるテキスト／RTF に書き出す。</summary>
public sealed class KimonTextReportExporter : ITextReportExporter
{
    public TextReportExportResult Export(TextReportExportRequest request)
    {
        // A null, empty or whitespace directory is rejected before anything is written to disk.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException(
                "Output directory is required.",
                nameof(request));
        }
        Directory.CreateDirectory(request.OutputDirectory);
        // Any format other than Rtf falls back to plain text with a .txt extension.
        var isRtf = request.Format == TextReportFormat.Rtf;
        var content = isRtf
            ? RtfReportBuilder.Build(request)
            : PlainTextReportBuilder.Build(request);
        var ext = isRtf ? "rtf" : "txt";
        // The whole name, extension included, is passed through MakeSafeFileName. WriteAllText
        // then overwrites any file that already has that name.
        var path = Path.Combine(request.OutputDirectory,
            FortuneKit.Pdf.PdfReportComponents.MakeSafeFileName($"鑑定書_{request.CustomerName}_{BizPdf.Stamp}.{ext}"));
        // テキスト版は Windows の既定（メモ帳）で多バイトを正しく表示できるよう BOM 付き UTF-8 で書く。
        // RTF は BOM なしで書く。
        File.WriteAllText(path, content, isRtf ? new UTF8Encoding(false) : new UTF8Encoding(true));
        // The size is read back from the file after writing, so it counts the BOM bytes too.
        return new TextReportExportResult(
            path, new FileInfo(path).Length, DateTimeOffset.Now,
            $"鑑定文を{(isRtf ? "RTF（Word互換）" : "テキスト")}で書き出しました。");
    }
}
