namespace KimonPro.Presentation.Navigation;

/// <summary>
/// Pro/Premium of the same EXE. Single policy for which screen templates are allowed; a Pro build
/// must never render a Premium-only screen. Allow-list (列挙拒否ではなく列挙許可) so a new screen is gated
/// until explicitly added here.
/// </summary>
public static class AppScreenPolicy
{
    /// <summary>Screens rendered only in Premium.</summary>
    public static readonly IReadOnlySet<AppScreen> PremiumOnlyScreens = new HashSet<AppScreen>
    {
        AppScreen.ReportStudio,
        AppScreen.LibraryViewer,
        AppScreen.LiveCockpit,
        AppScreen.MailReadingPack,
        AppScreen.PresentationMode,
    };

    /// <summary>True if <paramref name="screen"/> may be rendered with the current edition.</summary>
    public static bool IsAllowed(AppScreen screen) => AppEdition.IsPremium || !PremiumOnlyScreens.Contains(screen);
}
