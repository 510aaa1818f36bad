/*
 * Defines the exporter that turns a lecturer kit PDF request into a result.
 */

namespace KimonPro.Application.Operations;

public interface ILecturerKitPdfExporter
{
    LecturerKitPdfResult Export(LecturerKitPdfRequest request);
}
