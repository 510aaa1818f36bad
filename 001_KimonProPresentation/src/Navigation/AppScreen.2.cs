/*
 * Lists the screens that navigation can target. Member order sets each underlying integer, so
 * inserting a member shifts the values of every later member wherever those values are stored or
 * compared.
 */
namespace KimonPro.Presentation.Navigation;

/// <summary>
/// 画面識別子。仕様書 9.2 の全画面を列挙する。
/// First-run Diagnostics / 手動アクティベーションは 仕様書 5.1・4.2 に追加した
/// 必要画面。
/// </summary>
public enum AppScreen
{
    FirstRunDiagnostics,
    ManualActivation,
    Dashboard,
    CustomerManagement,
    IntakeExecution,
    ChartWorkbench,
    ChartDetails,
    FortuneCycles,
    RuleSetComparison,
    Compatibility,
    ReadingTextEditor,
    PdfReport,
    RuleSetSettings,
    MasterDataManagement,
    Practice,
    AiAssistant,
    SocialPost,
    Settings,
    /// <summary>Premium Studio: 見開きカバー→全12マス→方位+年月盤→直方図を束ねる商品設計付きレポート。</summary>
    ReportStudio,
    LibraryViewer,
    LiveCockpit,
    MailReadingPack,
    /// <summary>広報画像出力専用。 9 盤＋凡例を非インタラクティブ・等幅で1枚に詰める。通常画面の見栄えは変えない。</summary>
    PresentationMode,
}
