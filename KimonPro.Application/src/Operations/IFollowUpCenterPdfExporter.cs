/*
 * Defines the exporter that turns a follow-up center PDF request into a result.
 */

namespace KimonPro.Application.Operations;

public interface IFollowUpCenterPdfExporter
{
    FollowUpCenterPdfResult Export(FollowUpCenterPdfRequest request);
}
