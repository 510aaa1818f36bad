/*
 * Stand-in replacing the maker's unavailable WPF framework: the manual activation screen. The user
 * creates a request code for this machine (CreateActivationRequestCommand), sends it to the
 * seller, pastes the licence token received back into the key box and activates it
 * (ActivateLicenseCommand); both commands run the licence use cases through the shell view model.
 */
using System.Windows;
using System.Windows.Controls;
using static FortuneKit.Wpf.Views.SharedViewLayout;

namespace FortuneKit.Wpf.Views;

public class ActivationView : UserControl
{
    public ActivationView()
    {
        Content = new StackPanel
        {
            Margin = new Thickness(16),
            MaxWidth = 720,
            HorizontalAlignment = HorizontalAlignment.Left,
            Children =
            {
                Label("ProductName", 18),
                Label("LicenseDetail"),
                new TextBlock { Text = "1. この端末の申請コードを作成し、販売元へお送りください。", Margin = new Thickness(0, 8, 0, 4) },
                Command("申請コードを作成", "CreateActivationRequestCommand"),
                Input("ActivationRequestCode", readOnly: true, multiLine: true),
                new TextBlock { Text = "2. 販売元から届いたライセンスキーを貼り付けて認証してください。", Margin = new Thickness(0, 8, 0, 4) },
                Input("ActivationKeyInput", multiLine: true),
                Command("認証する", "ActivateLicenseCommand"),
                Label("StatusMessage")
            }
        };
    }
}
