using System.Collections.Generic;
using KimonPro.Core.Services;

namespace KimonPro.Text.Library;

public sealed record PremiumReadingEntry(string Category, string Key, string Title, string Body);

/// <summary>
/// KIMON文章 premium ライブラリ。
/// 各 library の項目を Category × Key × 値 の構造でまとめて提供する。
/// </summary>
public static class PremiumReadingLibrary
{
    /// <summary>Debug build では既定 true、Release build (配布) では既定 false。</summary>
    public static bool Enabled { get; set; } =
#if DEBUG
        true;
#else
        false;
#endif

    public static IEnumerable<PremiumReadingEntry> AllEntries() => AllEntriesLazy.Value;

    private static readonly System.Lazy<IReadOnlyList<PremiumReadingEntry>> AllEntriesLazy = new(BuildAllEntries);

    private static IReadOnlyList<PremiumReadingEntry> BuildAllEntries()
    {
        var list = new List<PremiumReadingEntry>();
        list.AddRange(Library.HachimonPurposeLibrary.Entries);
        list.AddRange(Library.KyuseiPalaceLibrary.Entries);
        list.AddRange(HasshinPurposeLibrary.Entries);
        list.AddRange(JikkanKokuoLibrary.Entries);
        list.AddRange(KakkyokuLibrary.Entries);
        list.AddRange(DirectionPurposeLibrary.Entries);
        list.AddRange(YojinLevelLibrary.Entries);
        return list;
    }
}

/// <summary>premium library の Key 文字列を八門 / 九星 / 八神 / 宮 / 目的 から作る。
/// </summary>
public static class PremiumLibraryKeys
{
    public static string DoorKey(KimonPro.Core.Domain.Door door)
        => door switch
        {
            KimonPro.Core.Domain.Door.Kyu  => "休門",
            KimonPro.Core.Domain.Door.Sei  => "生門",
            KimonPro.Core.Domain.Door.Sho  => "傷門",
            KimonPro.Core.Domain.Door.To   => "杜門",
            KimonPro.Core.Domain.Door.Kei  => "景門",
            KimonPro.Core.Domain.Door.Shi  => "死門",
            KimonPro.Core.Domain.Door.Kyo  => "驚門",
            KimonPro.Core.Domain.Door.Kai  => "開門",
            _ => throw new System.ArgumentOutOfRangeException(nameof(door))
        };

    public static string StarKey(KimonPro.Core.Domain.Star star)
        => star switch
        {
            KimonPro.Core.Domain.Star.Tenpo => "天蓬",
            KimonPro.Core.Domain.Star.Tenzei => "天芮",
            KimonPro.Core.Domain.Star.Tensho => "天冲",
            KimonPro.Core.Domain.Star.Tenpu => "天輔",
            KimonPro.Core.Domain.Star.Tenkin => "天禽",
            KimonPro.Core.Domain.Star.Tenshin => "天心",
            KimonPro.Core.Domain.Star.Tenchu => "天柱",
            KimonPro.Core.Domain.Star.Tennin => "天任",
            KimonPro.Core.Domain.Star.Tenei => "天英",
            _ => throw new System.ArgumentOutOfRangeException(nameof(star))
        };

    public static string DeityKey(KimonPro.Core.Domain.Deity deity)
        => deity switch
        {
            KimonPro.Core.Domain.Deity.Chifu => "直符",
            KimonPro.Core.Domain.Deity.Tota    => "螣蛇",
            KimonPro.Core.Domain.Deity.Taion   => "太陰",
            KimonPro.Core.Domain.Deity.Rikugo  => "六合",
            KimonPro.Core.Domain.Deity.Byakko  => "白虎",
            KimonPro.Core.Domain.Deity.Genbu   => "玄武",
            KimonPro.Core.Domain.Deity.Kyuchi  => "九地",
            KimonPro.Core.Domain.Deity.Kyuten  => "九天",
            _ => throw new System.ArgumentOutOfRangeException(nameof(deity))
        };

    public static string PalaceKey(KimonPro.Core.Domain.Palace palace)
        => palace switch
        {
            KimonPro.Core.Domain.Palace.Kan1 => "坎一宮",
            KimonPro.Core.Domain.Palace.Kon2 => "坤二宮",
            KimonPro.Core.Domain.Palace.Shin3 => "震三宮",
            KimonPro.Core.Domain.Palace.Son4 => "巽四宮",
            KimonPro.Core.Domain.Palace.Chu5 => "中五宮",
            KimonPro.Core.Domain.Palace.Ken6 => "乾六宮",
            KimonPro.Core.Domain.Palace.Da7 => "兌七宮",
            KimonPro.Core.Domain.Palace.Gon8 => "艮八宮",
            KimonPro.Core.Domain.Palace.Ri9 => "離九宮",
            _ => throw new System.ArgumentOutOfRangeException(nameof(palace))
        };

    public static string PurposeKey(HoiPurpose purpose)
        => purpose switch
        {
            HoiPurpose.General   => "総合",
            HoiPurpose.Wealth    => "求財",
            HoiPurpose.Love      => "恋愛",
            HoiPurpose.Negotiation => "交渉",
            HoiPurpose.Health    => "健康",
            HoiPurpose.Study     => "学業",
            HoiPurpose.Travel    => "旅行",
            _ => throw new System.ArgumentOutOfRangeException(nameof(purpose))
        };
}
