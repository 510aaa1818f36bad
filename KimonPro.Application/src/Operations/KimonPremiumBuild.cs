/*
 * Marks this build as not premium; being a const, its value is compiled into every caller that
 * reads it.
 */
namespace KimonPro.Application.Operations;

public static class KimonPremiumBuild
{
    public const bool IsPremium = false;
}
