namespace KimonPro.Core.Domain;

/// <summary>日付境界の判定方式。</summary>
public enum DayBoundaryMode
{
    /// <summary>00:00 で日付切替。</summary>
    Midnight,
    /// <summary>23:00 境界で翌日扱い。</summary>
    LateZiNextDay,
    /// <summary>23:00 で日干支のみ翌日。</summary>
    ZiSplit,
}
