/*
 * Turns a text report request into the reading document as plain text or as RTF. Both carry the
 * same parts in the same order: title and subject lines, the chart summary (only the groups
 * TextReportSections names), the reading text, the editable message placeholder and the
 * disclaimer. Reading headings written as 【見出し】 lines become bold paragraphs in the RTF.
 */
namespace KimonPro.Pdf;

using System.Text;
using KimonPro.Application.Operations;

internal static class TextReportParts
{
    public static IEnumerable<(string Text, bool Heading)> Lines(TextReportExportRequest r)
    {
        yield return ("鑑定書", true);
        yield return ($"お名前：{r.CustomerName} 様", false);
        yield return ($"テーマ：{r.Theme}", false);
        yield return ($"流派：{r.RuleSetName}", false);
        yield return ($"作成日：{DateTime.Now:yyyy年M月d日}", false);
        yield return ("", false);
        var summary = (r.SummaryLines ?? []).Where(l => TextReportSections.RelevantSummaryGroups.Contains(l.Group)).ToList();
        if (summary.Count > 0)
        {
            yield return ("■立盤結果", true);
            foreach (var l in summary)
                yield return ($"・{l.Group}｜{l.Label}：{l.Value}" + (string.IsNullOrWhiteSpace(l.Note) ? "" : $"（{l.Note}）"), false);
            yield return ("", false);
        }
        yield return ("■鑑定文", true);
        foreach (var line in (r.ReadingText ?? "").Replace("\r\n", "\n").Split('\n'))
            yield return (line, line.StartsWith('【') && line.TrimEnd().EndsWith('】'));
        yield return ("", false);
        yield return (TextReportSections.MessagePlaceholderHeading, true);
        yield return (TextReportSections.MessagePlaceholderBody, false);
        yield return ("", false);
        yield return ("■免責事項", true);
        yield return ((r.Profile ?? KimonPdfBranding.DefaultProfile).Disclaimer, false);
    }
}

/// <summary>鑑定文をプレーンテキスト（CRLF 改行）にする。</summary>
internal static class PlainTextReportBuilder
{
    public static string Build(TextReportExportRequest request)
    {
        var sb = new StringBuilder();
        foreach (var (text, _) in TextReportParts.Lines(request))
            sb.Append(text).Append("\r\n");
        return sb.ToString();
    }
}

/// <summary>鑑定文を RTF（Word 互換）にする。日本語は \uN? で書く。</summary>
internal static class RtfReportBuilder
{
    public static string Build(TextReportExportRequest request)
    {
        var sb = new StringBuilder();
        sb.Append(@"{\rtf1\ansi\ansicpg932\deff0\uc1{\fonttbl{\f0\fnil\fcharset128 ").Append("MS Mincho").Append(@";}}").Append("\r\n");
        sb.Append(@"\viewkind4\f0\fs21").Append("\r\n");
        foreach (var (text, heading) in TextReportParts.Lines(request))
        {
            sb.Append(heading ? @"{\b\fs24 " : "{").Append(Escape(text)).Append(@"}\par").Append("\r\n");
        }
        sb.Append('}');
        return sb.ToString();
    }

    static string Escape(string text)
    {
        var sb = new StringBuilder();
        foreach (var ch in text)
        {
            if (ch is '\\' or '{' or '}') sb.Append('\\').Append(ch);
            else if (ch == '\t') sb.Append(@"\tab ");
            else if (ch < 0x80 && !char.IsControl(ch)) sb.Append(ch);
            else if (!char.IsControl(ch)) sb.Append(@"\u").Append((int)(short)ch).Append('?');
        }
        return sb.ToString();
    }
}
