/*
 * Lists the workspace screens, and AppScreenPolicy keeps the last five, ReportStudio through
 * PresentationMode, Premium-only.
 */
namespace KimonPro.Presentation.Navigation;

/// <summary>
/// ワークスペースで切り替わる画面。<c>ShellViewModel.CurrentScreen</c> がこの値を保持し、
/// <c>MainWindow.xaml</c> の <c>ContentControl</c> を <see cref="AppShellPreferences"/> がテンプレートへ解決する。
/// <see cref="Migration"/> は Pro bundle（Legacy 旧文言圧縮＝Report Studio・Presentation Mode）のリンク先として内部値のみ残す。
/// </summary>
public enum AppScreen
{
    /// <summary>
    /// Being first, Reading has value 0 and is the default of an unset AppScreen.
    /// </summary>
    Reading,
    Consultant,
    FullDmcc,
    Hoi,
    Wayaku,
    Migration,
    Outputs,
    ReportStudio,
    LibraryViewer,
    LiveCockpit,
    // メール読解パック（有料）。手動・ローカル完結、外部送信なし。
    MailReadingPack,
    // 相談者向け説明モード（ローカル・同梱文言のみ・外部送信なし）。
    PresentationMode,
}
