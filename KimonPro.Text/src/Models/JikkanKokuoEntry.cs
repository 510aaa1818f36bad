/*
 * One row of the stem-pair table, matched on its Heaven and Earth values.
 */
namespace KimonPro.Text.Models;

public sealed record JikkanKokuoEntry(string Heaven, string Earth, string Name, string Rank, string Meaning)
{
    /// <summary>
    /// Joined with no separator, so different pairs can produce the same Key.
    /// </summary>
    public string Key => Heaven + Earth;
}
