/*
 * Immutable records carrying a theme choice with its label, and preformatted text rows for palace
 * and kakkyoku tables shown by presentation views.
 */
namespace KimonPro.Presentation.ViewModels;

public sealed record PresentationThemeOption(PresentationTheme Theme, string Label);

public sealed record PresentationPalaceRow(
    string PalaceName,
    string DirectionName,
    string Star,
    string Door,
    string Deity,
    string Stems,
    string Flags);

public sealed record PresentationKakkyokuRow(string Where, string Name, string Kind, string Meaning);
