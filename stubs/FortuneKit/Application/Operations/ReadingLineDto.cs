// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書の表に載せる一行（グループ・項目・値・補足）。</summary>
public sealed record ReadingLineDto(string Group, string Label, string Value, string Note);
