/*
 * Holds the one shared practitioner profile that every PDF export request starts with unless the
 * caller replaces it.
 */
namespace KimonPro.Pdf;

using FortuneKit.Application.Operations;

internal static class KimonPdfBranding
{
    public static PractitionerProfile DefaultProfile { get; } = new PractitionerProfile(
        "奇門遁甲プロ鑑定",
        "",
        "",
        "#0C2236",
        "遁",
        "本鑑定は奇門遁甲（時家転盤・拆補法）に基づく傾向の整理であり、結果を保証するものではありません。医療・法律・投資など専門的な判断の代替にはなりません。");
}
