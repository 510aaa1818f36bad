/*
 * Defines the exporter that turns a ruleset comparison PDF request into a result, and keeps beside
 * it the refusal notices for eight further premium-only business features.
 */
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

public interface IKimonRulesetComparisonPdfExporter
{
    KimonRulesetPdfResult Export(KimonRulesetPdfRequest request);
}

/// <summary>
/// Every notice follows one pattern: the feature name, then a statement that it is limited to the
/// pro premium edition, then that it can be used there; new entries should keep this wording so all
/// refusals read alike.
/// </summary>
public static class KimonBusinessMessages
{
    public const string RulesetRefused = "流派比較PDFはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
    public const string FamilyRefused = "家族相性マトリクスPDFはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
    public const string MailRefused = "メール鑑定パックはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
    public const string LecturerRefused = "講師キットPDFはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
    public const string FollowUpRefused = "フォローセンターPDFはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
    public const string PrepSheetRefused = "鑑定準備シートPDFはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
    public const string MonthlyRefused = "月運深掘りレポートPDFはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
    public const string SnsRefused = "SNS素材スタジオはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
}
