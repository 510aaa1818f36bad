/*
 * Defines the exporter that turns a text report request into a result.
 */

namespace KimonPro.Application.Operations;

public interface ITextReportExporter
{
    TextReportExportResult Export(TextReportExportRequest request);
}
