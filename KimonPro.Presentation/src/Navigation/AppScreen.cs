/*
 * Lists the workspace screens, and AppScreenPolicy keeps the five from ReportStudio through
 * PresentationMode, Premium-only.
 */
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
/// <remarks>
/// ワークスペースで切り替わる画面。<c>ShellViewModel.CurrentScreen</c> がこの値を保持し、
/// <c>MainWindow.xaml</c> の <c>ContentControl</c> を <see cref="AppShellPreferences"/> がテンプレートへ解決する。
/// <see cref="Migration"/> は Pro bundle（Legacy 旧文言圧縮＝Report Studio・Presentation Mode）のリンク先として内部値のみ残す。
/// </remarks>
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
    // メール読解パック（有料）。手動・ローカル完結、外部送信なし。
    MailReadingPack,
    // 相談者向け説明モード（ローカル・同梱文言のみ・外部送信なし）。
    /// <summary>広報画像出力専用。 9 盤＋凡例を非インタラクティブ・等幅で1枚に詰める。通常画面の見栄えは変えない。</summary>
    PresentationMode,
    /// <summary>
    /// Reading and the members after it come after PresentationMode, so no earlier value shifts.
    /// </summary>
    Reading,
    Consultant,
    FullDmcc,
    Hoi,
    Wayaku,
    Migration,
    Outputs,
}
