/*
 * Describes a ruleset profile as an id, a display name and three board-building choices, and
 * supplies presets: the standard profile and a user-defined profile built from any three choices.
 */
using KimonPro.Core.Domain;

namespace KimonPro.Rulesets;

/// <summary>流派プロファイル。日界・値使起点・八門追従の3軸で盤の出し方を決める。</summary>
public sealed record KimonProfile(
    string Id,
    string DisplayName,
    DayBoundaryMode DayBoundary,
    ZhiShiCountOrigin ZhiShiOrigin,
    DoorFollowMode DoorFollow);

/// <summary>既定のプロファイル。</summary>
public static class KimonProfilePresets
{
    /// <summary>日本標準（時家転盤・拆補法、夜0時切替・実宮起点・剛体リング）。</summary>
    public static KimonProfile Standard { get; } = new(
        "JP_STANDARD_JIKA_TENBAN", "日本標準", DayBoundaryMode.Midnight, ZhiShiCountOrigin.RawPalace, DoorFollowMode.RigidRing);

    /// <summary>3軸を利用者が選ぶプロファイル。</summary>
    public static KimonProfile UserDefined(DayBoundaryMode dayBoundary, ZhiShiCountOrigin zhiShiOrigin, DoorFollowMode doorFollow) =>
        new("USER_DEFINED", "ユーザー定義", dayBoundary, zhiShiOrigin, doorFollow);

    /// <summary>
    /// The user-defined entry starts from the standard's three choices, so both entries chart alike
    /// and differ only in id and name.
    /// </summary>
    public static IReadOnlyList<KimonProfile> GetAll() =>
        [Standard, UserDefined(Standard.DayBoundary, Standard.ZhiShiOrigin, Standard.DoorFollow)];
}
