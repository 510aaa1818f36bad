/*
 * Defines the exporter that turns a mail reading PDF request into a result.
 */
using KimonPro.Application.Analysis;

namespace KimonPro.Application.Operations;

public interface IMailReadingPdfExporter
{
    MailReadingPdfResult Export(MailReadingPdfRequest request);
}
