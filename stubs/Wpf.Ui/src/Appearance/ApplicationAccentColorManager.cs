/*
 * Stand-in replacing the unavailable WPF-UI library: only the accent-colour call the desktop makes.
 * Apply puts the accent colour and its brush into the application's resources under the keys
 * SystemAccentColor and SystemAccentBrush; it loads no theme dictionaries.
 */
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

public enum ApplicationTheme
{
    Unknown,
    Dark,
    Light,
    HighContrast
}

public static class ApplicationAccentColorManager
{
    /// <summary>The accent colour last applied.</summary>
    public static Color SystemAccent { get; private set; } = Color.FromRgb(0, 120, 212);

    public static void Apply(Color systemAccent, ApplicationTheme applicationTheme = ApplicationTheme.Light, bool systemGlassColor = false)
    {
        SystemAccent = systemAccent;
        if (System.Windows.Application.Current is { } app)
        {
            app.Resources["SystemAccentColor"] = systemAccent;
            app.Resources["SystemAccentBrush"] = new SolidColorBrush(systemAccent);
        }
    }
}
