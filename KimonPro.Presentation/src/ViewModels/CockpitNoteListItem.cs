namespace KimonPro.Presentation.ViewModels;

/// <summary>
/// 鑑定メモ一覧の各行データ。
/// </summary>
public sealed record CockpitNoteListItem(
    string EntryId,
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string DisplayText);
