/*
 * Defines the exporter that turns a preparation sheet PDF request into a single PDF result.
 */
using KimonPro.Application.Analysis;
using KimonPro.Application.DailyMessages;
using KimonPro.Core.Enums;

namespace KimonPro.Application.Operations;

public interface IPrepSheetPdfExporter
{
    PrepSheetPdfResult Export(PrepSheetPdfRequest request);
}
