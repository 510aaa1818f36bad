/*
 * Defines the exporter that turns a diff report PDF request into a result.
 */
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

public interface IKimonDiffReportPdfExporter
{
    KimonDiffPdfResult Export(KimonDiffPdfRequest request);
}
