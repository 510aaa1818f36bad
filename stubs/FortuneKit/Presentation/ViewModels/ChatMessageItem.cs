// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.Presentation.ViewModels;

/// <summary>アシスタント画面の一発言。IsWelcome は最初のあいさつ。</summary>
public sealed record ChatMessageItem(string Text, bool IsUser, bool IsWelcome);
