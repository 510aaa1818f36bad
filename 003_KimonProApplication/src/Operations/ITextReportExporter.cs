/*
 * Defines the exporter that turns a text report request into a result.
 */
using KimonPro.Application.Analysis;

namespace KimonPro.Application.Operations;

public interface ITextReportExporter
{
    TextReportExportResult Export(TextReportExportRequest request);
}
