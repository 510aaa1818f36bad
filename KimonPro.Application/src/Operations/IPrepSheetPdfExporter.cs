/*
 * Defines the exporter that turns a preparation sheet PDF request into a single PDF result.
 */

namespace KimonPro.Application.Operations;

public interface IPrepSheetPdfExporter
{
    PrepSheetPdfResult Export(PrepSheetPdfRequest request);
}
