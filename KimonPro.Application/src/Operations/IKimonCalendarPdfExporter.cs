/*
 * Defines the exporter that turns a calendar PDF request into a result.
 */
using KimonPro.Core.Domain;

namespace KimonPro.Application.Operations;

public interface IKimonCalendarPdfExporter
{
    KimonCalendarPdfResult Export(KimonCalendarPdfRequest request);
}
