/*
 * Stand-in replacing the maker's unavailable WPF framework: small helpers the three shared views
 * use to build their controls in code, each bound to a member of the shell view model they inherit
 * as DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace FortuneKit.Wpf.Views;

internal static class SharedViewLayout
{
    public static TextBlock Label(string path, double fontSize = 13) => Bound(new TextBlock
    {
        TextWrapping = TextWrapping.Wrap,
        FontSize = fontSize,
        Margin = new Thickness(0, 0, 0, 8)
    }, TextBlock.TextProperty, path, BindingMode.OneWay);

    public static TextBox Input(string path, bool readOnly = false, bool multiLine = false) => Bound(new TextBox
    {
        IsReadOnly = readOnly,
        AcceptsReturn = multiLine,
        TextWrapping = multiLine ? TextWrapping.Wrap : TextWrapping.NoWrap,
        VerticalScrollBarVisibility = multiLine ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled,
        Margin = new Thickness(0, 0, 0, 8)
    }, TextBox.TextProperty, path, readOnly ? BindingMode.OneWay : BindingMode.TwoWay);

    public static Button Command(string caption, string commandPath) => Bound(new Button
    {
        Content = caption,
        Padding = new Thickness(12, 4, 12, 4),
        Margin = new Thickness(0, 0, 8, 8),
        HorizontalAlignment = HorizontalAlignment.Left
    }, Button.CommandProperty, commandPath, BindingMode.OneWay);

    private static T Bound<T>(T element, DependencyProperty property, string path, BindingMode mode) where T : FrameworkElement
    {
        element.SetBinding(property, new Binding(path) { Mode = mode, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        return element;
    }
}
