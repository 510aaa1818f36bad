/*
 * Chooses which content the presentation mode's point chip shows, one theme at a time.
 */
namespace KimonPro.Presentation.ViewModels;

/// <summary>プレゼンモードの「今日のポイント」チップテーマ。切替で内容自体を差し替える。</summary>
public enum PresentationTheme
{
    BoardOverview,   // 凶方位を統合した8方位盤
    BestDirections,  // 大吉〜吉の候補だけ（吉方位瞬読み）
    PalaceGrid,      // 九宮盤
    Kakkyoku,        // 格局
}
