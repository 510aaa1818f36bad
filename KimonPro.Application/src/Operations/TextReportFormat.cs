/*
 * Names the two formats a text report can be written in.
 */
using KimonPro.Rulesets;

namespace KimonPro.Application.Operations;

public enum TextReportFormat
{
    Txt,
    Rtf
}
