/*
 * Stand-in replacing the maker's unavailable WPF framework: asks a yes/no question in a WPF
 * message box and answers true only for Yes.
 */
using System.Windows;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Wpf.Services;

public sealed class WpfConfirmationDialog : IConfirmationDialog
{
    public bool Confirm(string title, string message) =>
        MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
}
