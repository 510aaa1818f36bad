/*
 * Defines the exporter that turns a date-selection report PDF request into a result.
 */
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

public interface IKimonTakujitsuReportPdfExporter
{
    KimonTakujitsuPdfResult Export(KimonTakujitsuPdfRequest request);
}
