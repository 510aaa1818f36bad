/*
 * Stand-in replacing the maker's unavailable WPF framework. The shared skin (WPF-UI theming) is not
 * available, so Apply adds nothing to the application and IsActive is false; the desktop then
 * skips its accent-colour call and keeps the default WPF look.
 */
namespace FortuneKit.Wpf;

public static class FortuneSkin
{
    public static bool IsActive => false;

    public static void Apply(System.Windows.Application application)
    {
    }
}
