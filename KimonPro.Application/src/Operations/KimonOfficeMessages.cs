/*
 * Holds the Japanese notices shown when text/RTF export, .ics calendar export or bulk production
 * is requested, each saying the feature belongs only to the pro premium edition.
 */
namespace KimonPro.Application.Operations;

public static class KimonOfficeMessages
{
    public const string TextRefused = "テキスト/RTF書き出しはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
    public const string IcsRefused = "予約のカレンダー書き出し（.ics）はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
    public const string BatchRefused = "一括量産はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
}
