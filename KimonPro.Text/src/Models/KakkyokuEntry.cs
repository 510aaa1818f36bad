/*
 * One row of the pattern table, found by ordinal Id through FindKakkyoku.
 */
namespace KimonPro.Text.Models;

public sealed record KakkyokuEntry(string Id, string Name, string Kind, string Meaning);
