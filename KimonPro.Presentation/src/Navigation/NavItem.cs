namespace KimonPro.Presentation.Navigation;

/// <summary>ナビゲーション項目（画面・表示名・アイコン文字）。</summary>
public sealed record NavItem(AppScreen Screen, string Label, string Glyph);
