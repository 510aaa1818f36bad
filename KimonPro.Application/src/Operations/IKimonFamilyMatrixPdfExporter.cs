/*
 * Defines the exporter that turns a family matrix PDF request into a result.
 */
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

public interface IKimonFamilyMatrixPdfExporter
{
    KimonFamilyPdfResult Export(KimonFamilyPdfRequest request);
}
