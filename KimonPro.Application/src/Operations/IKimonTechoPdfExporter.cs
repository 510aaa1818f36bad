/*
 * Defines the exporter that turns a handbook PDF request into a result.
 */
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

public interface IKimonTechoPdfExporter
{
    KimonTechoPdfResult Export(KimonTechoPdfRequest request);
}
