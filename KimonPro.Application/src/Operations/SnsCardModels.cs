/*
 * Lists the template, size and colour choices for SNS cards; templates start at one, so default
 * zero names no template.
 */

namespace KimonPro.Application.Operations;

public enum SnsCardTemplateKind
{
    TodayHoi = 1, TodayDoor = 2, TodayKakkyoku = 3
}

public enum SnsCardSizeKind
{
    Square, Portrait
}

public enum SnsCardColorThemeKind
{
    White, Ink, Kinari
}
