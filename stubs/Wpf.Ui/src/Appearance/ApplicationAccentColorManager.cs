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
    Light
}

public static class ApplicationAccentColorManager
{
    public static void Apply(Color systemAccent, ApplicationTheme applicationTheme)
    {
        if (System.Windows.Application.Current is { } app)
        {
            app.Resources["SystemAccentColor"] = systemAccent;
            app.Resources["SystemAccentBrush"] = new SolidColorBrush(systemAccent);
        }
    }
}
