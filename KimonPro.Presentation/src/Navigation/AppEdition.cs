/*
 * Fixes the shipped edition at Premium, and the boolean helpers compare against that single value,
 * so IsPro is false here.
 */
namespace KimonPro.Presentation.Navigation;

/// <summary>
/// 旧 feature flag ファサード。<see cref="FortuneEditionDefinition"/> が唯一の真実（無料 Basic / Pro / Premium）。
/// </summary>
public static class AppEdition
{
    /// <summary>配布 edition。</summary>
    public static FortuneEditionKind Kind { get; } = FortuneEditionKind.Premium;

    /// <summary>Pro edition かどうか。</summary>
    public static bool IsPro => Kind == FortuneEditionKind.Pro;

    public static bool IsPremium => Kind == FortuneEditionKind.Premium;

    /// <summary>
    /// True for both Pro and Premium builds.
    /// </summary>
    public static bool IsProLevel => IsPro || IsPremium;
}
