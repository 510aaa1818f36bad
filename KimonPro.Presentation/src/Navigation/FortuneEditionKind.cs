/*
 * Identifies the product edition as one of two values, Pro or Premium.
 */
namespace KimonPro.Presentation.Navigation;

/// <summary>
/// Pro / Premium 版の違い。既存機能の「見せ方の選択」であり、解析計算
/// • ルールセット互換性 を版で分けない制約を保つ。
/// 仕様書 4.1（Premium では鑑文テンプレート編集とレポート項目選択が有効）。
/// </summary>
public enum FortuneEditionKind
{
    Pro,
    Premium,
}
