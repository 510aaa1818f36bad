/*
 * Defines the exporter that turns a mail reading PDF request into a result.
 */

namespace KimonPro.Application.Operations;

public interface IMailReadingPdfExporter
{
    MailReadingPdfResult Export(MailReadingPdfRequest request);
}
