using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

/// <summary>
/// 金闕盤カレンダー。選択した年月の全日を
/// 12 地支の時盤遁局つきで列挙する。
/// </summary>
public sealed record KimonCalendarContent(
    int Year,
    int Month,
    string ProfileName,
    IReadOnlyList<string> HourLabels,
    IReadOnlyList<KimonCalendarDayRow> Days);
