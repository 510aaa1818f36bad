/*
 * Holds the main window's bindable state as generated observable properties and reacts to changes
 * through partial change hooks. A screen change passes lock and availability checks, and either
 * check may reassign the screen. That reassignment runs the same hook again with the corrected
 * value before the title and navigation are synced. Intake inputs and rule-set changes redraw the
 * chart. The other fields hold input text, status text and SVG output for moves, appointments,
 * revenue, calendar export, compatibility, direction readings and date selection.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FortuneKit.Presentation.ViewModels;
using KimonPro.Application.Compatibility;
using KimonPro.Presentation.Models;
using KimonPro.Presentation.Navigation;

namespace KimonPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    // --- プレビュー進行中 ---
    [ObservableProperty] private bool _isPreviewBusy;
    [ObservableProperty] private string? _previewStatus = string.Empty;
    [ObservableProperty] private string? _officeTextExportStatus = string.Empty;

    [ObservableProperty] private string _rikkouMoveDateText = "";
    /// <summary>
    /// Raises the change for the rule-set name and rebuilds the master rows before redrawing the
    /// chart.
    /// </summary>
    partial void OnSelectedRuleSetIdChanged(string value)
    {
        OnPropertyChanged(nameof(SelectedRuleSetName));
        RebuildMasterRows();
        RecomputeChart();
    }

    [ObservableProperty] private string _rikkouPurposeLabel = "";
    [ObservableProperty] private string _rikkouTargetDirection = "";
    [ObservableProperty] private string _rikkouStatus = "";
    [ObservableProperty] private string _rikkouYearSummary = "";
    [ObservableProperty] private string _rikkouMonthSummary = "";
    [ObservableProperty] private string _rikkouYearSvg = "";
    [ObservableProperty] private string _rikkouMonthSvg = "";

    [ObservableProperty] private string _newAppointmentName = "";
    [ObservableProperty] private string _newAppointmentDate = "";
    [ObservableProperty] private string _newAppointmentFee = "";
    [ObservableProperty] private string _newAppointmentTheme = "";
    [ObservableProperty] private string _revenueSummaryText = "";
    [ObservableProperty] private string _icsFromDateText = "";
    [ObservableProperty] private string _icsDaysText = "";
    [ObservableProperty] private string? _icsExportStatus = "";

    /// <summary>
    /// Every rejected value is replaced by assigning SelectedScreen, which re-enters this hook, so
    /// only an accepted screen reaches the title and navigation sync.
    /// </summary>
    partial void OnSelectedScreenChanged(AppScreen value)
    {
        // While locked, every screen but ManualActivation is redirected there.
        if (IsLocked && value != AppScreen.ManualActivation)
        {
            SelectedScreen = AppScreen.ManualActivation;
            return;
        }

        // A disallowed screen, and in trial one that the trial menu does not reach (a sub-screen
        // counts as its parent), falls back to IntakeExecution in trial mode and to Dashboard otherwise.
        if (!AppScreenPolicy.IsAllowed(value) || IsTrial && TrialNavItems.All(n => n.Screen != NavParent(value)))
        {
            // その環境に無い画面は前の表示を出さずに表示中画面切り替え
            SelectedScreen = IsTrial ? AppScreen.IntakeExecution : AppScreen.Dashboard;
            return;
        }
        OnPropertyChanged(nameof(CurrentScreenTitle));
        SyncNavSelection();
    }

    /// <summary>選択された項目を SelectedScreen に反映。</summary>
    partial void OnSelectedNavItemChanged(NavItem? value)
    {
        // Changes made while _isSyncingNav is set, and cleared selections, are ignored, so syncing
        // the navigation does not write back to SelectedScreen.
        if (_isSyncingNav || value == null) return;
        SelectedScreen = value.Screen;
    }

    /// <summary>
    /// Each edit to these inputs redraws the whole chart, including every keystroke in a bound text
    /// field.
    /// </summary>
    partial void OnIntakeDisplayNameChanged(string value) => RecomputeChart();
    partial void OnIntakeMomentDateTextChanged(string value) => RecomputeChart();
    partial void OnIntakeMomentTimeTextChanged(string value) => RecomputeChart();
    partial void OnSelectedBanKindLabelChanged(string value) => RecomputeChart();
    partial void OnSelectedPurposeLabelChanged(string value) => RecomputeChart();

    // ═════════════════════════════════════════════════════════════════
    // 相性比較（二名）
    // ═════════════════════════════════════════════════════════════════
    [ObservableProperty] private CustomerListItem? _selectedCompatibilityCustomerB;
    /// <summary>
    /// Stays null until a comparison result is assigned.
    /// </summary>
    [ObservableProperty] private KimonCompatibilityDocument? _lastCompatibility;

    [ObservableProperty] private string _groupSummary = "";
    [ObservableProperty] private string _hoiPurposeLabel = "";
    [ObservableProperty] private string _hoiStatus = "";
    /// <summary>
    /// Starts at the time the view model is constructed.
    /// </summary>
    [ObservableProperty] private DateTime _hoiComputedAt = DateTime.Now;
    /// <summary>
    /// Changing the reading text also raises the change for HasHoiDeepReading.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasHoiDeepReading))]
    private string _hoiDeepReadingText = "";

    // ----- 択日（Takujitsu）-----
    [ObservableProperty] private string _takujitsuFromText = "";
    [ObservableProperty] private string _takujitsuToText = "";
    [ObservableProperty] private string _takujitsuPurposeLabel = "";
    [ObservableProperty] private string _takujitsuStatus = "";
}
