/*
 * Describes loading and saving report layout settings as one unit.
 */
namespace KimonPro.Application.Operations;

public interface IReportLayoutStore
{
    ReportLayoutSettings? Load();
    void Save(ReportLayoutSettings settings);
}
