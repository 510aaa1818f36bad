// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.Presentation.Services;

/// <summary>はい／いいえの確認（デスクトップ側が実装する）。</summary>
public interface IConfirmationDialog
{
    bool Confirm(string title, string message);
}

/// <summary>保存先フォルダの選択（デスクトップ側が実装する）。取り消しなら null。</summary>
public interface ISaveLocationPicker
{
    string? PickFolder(string title, string? initialFolder);
}
