/*
 * Stand-in replacing the maker's unavailable WPF framework. There is no model server to download
 * from, so EnsureModel shows nothing and downloads nothing; the local AI then reports itself
 * unavailable and the program's offline answers are used.
 */
using FortuneKit.LocalAi;

namespace FortuneKit.Wpf;

public static class ModelDownloadDialog
{
    public static void EnsureModel(LocalAiOptions options)
    {
    }
}
