/*
 * Describes loading and saving the whole mail template set as one unit.
 */
namespace KimonPro.Application.Operations;

public interface IMailTemplateStore
{
    MailTemplateSet Load();
    void Save(MailTemplateSet templates);
}
