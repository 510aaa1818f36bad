/*
 * Stand-in replacing the maker's unavailable WPF framework. There is no update server, so the
 * background check starts nothing and never prompts.
 */
using System.Windows;

namespace FortuneKit.Wpf;

public static class UpdatePrompt
{
    public static void StartBackgroundCheck(Window owner, string productId, bool quietWhenCurrent)
    {
    }
}
