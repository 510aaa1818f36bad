namespace KimonPro.Core.Domain;

/// <summary>奇門盤の種類。</summary>
public enum BanKind
{
    /// <summary>時盤。</summary>
    Toki,
    /// <summary>飛盤。</summary>
    Hi,
    /// <summary>立則盤（年）。</summary>
    RikkouNen,
    /// <summary>立則盤（月）。</summary>
    RikkouGetsu,
}
