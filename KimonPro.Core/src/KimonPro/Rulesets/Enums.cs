/*
 * Ruleset option enums; DeitySet, PaipanMode and KikyokuMode each have one member, so each one's
 * default value is that member.
 */
namespace KimonPro.Rulesets;

/// <summary>八神列。</summary>
public enum DeitySet
{
    /// <summary>白虎玄武版。</summary>
    ByakkoGenbu,
}

/// <summary>時盤の方式。</summary>
public enum PaipanMode
{
    /// <summary>伝統天盤方式。</summary>
    Tenban,
}

/// <summary>吉局判定。</summary>
public enum KikyokuMode
{
    Takuho,
}

/// <summary>値使を数え始める宮。</summary>
public enum ZhiShiCountOrigin
{
    RawPalace,
    YadorePalace,
}
