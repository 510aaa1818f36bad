/*
 * Wires property-change hooks to refreshes: a new fortune year recomputes monthly fortunes, and a
 * new month recomputes daily ones. A new customer selection updates the delete state, the intake
 * name and the reading history, and a new purpose label recalculates the direction navigation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using KimonPro.Presentation.Models;

namespace KimonPro.Presentation.ViewModels;

/// <summary>
/// 手動鑑定ワークベンチ用 MainViewModel。業務状態とユースケースは <see cref="FortuneKit.Presentation.ViewModels.FortuneShellViewModelBase"/> に集約。
/// </summary>
public partial class ShellViewModel : FortuneKit.Presentation.ViewModels.FortuneShellViewModelBase
{
    private static readonly FortuneKit.Application.Operations.PractitionerProfile DefaultBranding = new(
        "奇門遁甲プロ鑑定",
        string.Empty,
        string.Empty,
        "#1F2A30",
        "遁",
        "本鑑定は伝統技法に基づく参考情報であり、医療・法律・投資等の専門判断の代替ではありません。");

    partial void OnFortuneYearChanged(int value) => RefreshMonthlyFortunes();

    partial void OnFortuneMonthChanged(int value) => RefreshDailyFortunes();

    // 選択顧客を切り替えたら削除可否と直近鑑定を引き直す。
    partial void OnSelectedCustomerChanged(Models.CustomerListItem? value)
    {
        // The computed flag and the command's enabled state both follow the selection, so each is
        // announced again here.
        OnPropertyChanged(nameof(CanDeleteSelectedCustomer));
        DeleteSelectedCustomerCommand.NotifyCanExecuteChanged();

        // 台帳から相談者を選んだ瞬間だけ相談者名へ反映（一方向同期）。value==null では相談者名を変えない。
        if (value is not null)
        {
            IntakeDisplayName = value.DisplayName;
        }

        // Runs even when the selection becomes null, unlike the name copy above.
        RefreshReadingHistory();
    }

    // HOI 目的を切り替えたら方位ナビを再計算する。
    partial void OnHoiPurposeLabelChanged(string value) => RefreshHoiNow();
}
