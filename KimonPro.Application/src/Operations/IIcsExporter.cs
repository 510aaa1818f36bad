/*
 * Defines the exporter that turns an .ics request into an export result.
 */
namespace KimonPro.Application.Operations;

public interface IIcsExporter
{
    IcsExportResult Export(IcsExportRequest request);
}
