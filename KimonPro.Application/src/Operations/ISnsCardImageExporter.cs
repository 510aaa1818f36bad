/*
 * Defines the card image exporter: Export yields one result, while ExportWeek yields a list of
 * results from the same request.
 */

namespace KimonPro.Application.Operations;

public interface ISnsCardImageExporter
{
    SnsCardExportResult Export(SnsCardExportRequest request);
    IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request);
}
