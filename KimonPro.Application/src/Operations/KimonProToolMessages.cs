/*
 * Holds the Japanese refusal notices for the calendar PDF, the purpose-based date report PDF, the
 * yearly handbook PDF and the repeater diff report PDF, each stating the feature is limited to the
 * pro premium edition.
 */
namespace KimonPro.Application.Operations;

public static class KimonProToolMessages
{
    public const string CalendarRefused = "奇門暦PDFはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
    public const string TakujitsuRefused = "目的別択日レポートPDFはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
    public const string TechoRefused = "年間開運手帳PDFはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
    public const string DiffRefused = "リピーター差分レポートPDFはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
}
