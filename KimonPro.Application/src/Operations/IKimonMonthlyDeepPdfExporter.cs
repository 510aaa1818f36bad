/*
 * Defines the exporter that turns a monthly deep PDF request into a result.
 */
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

public interface IKimonMonthlyDeepPdfExporter
{
    KimonMonthlyDeepPdfResult Export(KimonMonthlyDeepPdfRequest request);
}
