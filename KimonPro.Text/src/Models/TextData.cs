/*
 * Immutable positional records hold the reading data, each pairing text with keys such as theme,
 * purpose or level.
 */
using System.Collections.Generic;

namespace KimonPro.Text.Models
{
    /// <summary>
    /// Element and Palace default to null, and record equality compares Keywords by reference.
    /// </summary>
    public sealed record ElementDomainEntry(
        string Id,
        string Name,
        string Classification,
        string Meaning,
        IReadOnlyList<string> Keywords,
        PurposePoints Points,
        string? Element = null,
        string? Palace = null);

    public sealed record ThemeReadingEntry(string Theme, string Level, string Text);

    public sealed record HoiNavEntry(string Purpose, string Level, string Text);

    public sealed record GlossaryEntry(string Term, string Meaning);
}
