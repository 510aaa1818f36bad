/*
 * Small helpers shared by the business PDF exporters (family, mail, lecturer kit, follow-up,
 * prep sheet, monthly deep). Stamp is the local time stamp that goes into file names. Save creates
 * the output folder, writes the document under a safe file name and reads back the size and page
 * count. Note draws a boxed washi-coloured remark, and KeyValueTable draws a label/value table.
 */
namespace KimonPro.Pdf;

using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

internal static class BizPdf
{
    // ファイル名に入れる作成時刻（秒まで）。
    public static string Stamp => DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);

    public static (string Path, long Bytes, int Pages) Save(Document document, string directory, string fileName)
    {
        Directory.CreateDirectory(directory);
        var path = Path.Combine(directory, PdfReportComponents.MakeSafeFileName(fileName));
        document.GeneratePdf(path);
        return (path, new FileInfo(path).Length, KimonToolPdf.CountPages(path));
    }

    // 枠付きの注記（和紙色の地）
    public static void Note(ColumnDescriptor column, PdfPalette p, string text, float paddingTop = 12f)
    {
        column.Item().PaddingTop(paddingTop).Background(p.Washi).Border(0.6f).BorderColor(p.Line).Padding(8f)
            .Text(text).FontSize(9.6f).FontColor(p.Ink).LineHeight(1.55f);
    }

    // 項目名と値の2列表
    public static void KeyValueTable(IContainer container, PdfReportContext ctx, IReadOnlyList<(string Label, string Value)> rows)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(cols =>
            {
                cols.ConstantColumn(130f);
                cols.RelativeColumn();
            });
            foreach (var (label, value) in rows)
                PdfReportComponents.AddKeyValueRow(table, ctx, label, value);
        });
    }
}
