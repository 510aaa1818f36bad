/*
 * Builds a complete hour or day chart from one moment. Calculate asks the calendar for the
 * pillars, the current solar term and the 符頭, derives the 元 from the 符頭 branch, and looks up the 遁
 * and 局数 from the term id and that 元. BuildBoard then lays out the 地盤 over palace numbers 1–9 and
 * rotates stars, 天盤 stems and doors around the eight-palace ring. It places the deities and
 * gathers the markers. Every rotation is an index difference taken mod 8 on Ring8, with 中宮 swapped
 * for 坤2 wherever a ring position is needed.
 */
using KimonPro.Core.Domain;
using KimonPro.Rulesets;

namespace KimonPro.Core.Services;

/// <summary>
/// Orchestrates <see cref="IKimonCalendar"/> + <see cref="KyokusuTable"/> +
/// <see cref="XunTable"/> into a full <see cref="KimonChart"/> for either the
/// 時盤 (Hour) or 日盤 (Day) board.
///
/// Algorithm:
///  1. 地盤: the sequence 戊己庚辛壬癸丁丙乙 is laid out from the 局数 palace,
///     ascending in 陽遁 and descending in 陰遁 (中宮 included).
///  2. The relevant pillar is the 時柱 for the hour board, otherwise the 日柱.
///     Its 旬首 gives the 遁干; the 地盤 palace of that stem is the 直符 palace.
///  3. Stars and 天盤 rotate around the eight outer palaces so that the 直符
///     palace's star lands on the palace of the pillar's stem (on its own
///     palace for 甲 stems). 中宮 borrows 坤2 on both ends.
///  4. 天禽 rides with 坤's star: the palace it lands on is the
///     ChinYadorePalace and receives 中宮's 地盤干 first.
///  5. 直使: the door of the 直符 palace, walked numerically by the pillar's
///     offset within its 旬; all doors rotate to match (optionally mirrored in 陰遁).
///  6. 八神: 直符 sits where the 直符 star lands, the rest follow around the ring
///     in the direction given by the 遁.
/// </summary>
public sealed class KimonChartCalculator : IKimonChartCalculator
{
    // Eight outer palaces in ring order (中宮 excluded).
    private static readonly Palace[] Ring8 =
    [
        Palace.Kan1, Palace.Gon8, Palace.Shin3, Palace.Son4,
        Palace.Ri9, Palace.Kon2, Palace.Da7, Palace.Ken6,
    ];

    // Eight outer palaces in the opposite ring order, used to lay out the 八神.
    private static readonly Palace[] DeityRing =
    [
        Palace.Kan1, Palace.Ken6, Palace.Da7, Palace.Kon2,
        Palace.Ri9, Palace.Son4, Palace.Shin3, Palace.Gon8,
    ];

    // 八神 in laying order, starting from 直符.
    private static readonly Deity[] DeitySequence =
    [
        Deity.Chifu, Deity.Tota, Deity.Taion, Deity.Rikugo,
        Deity.Byakko, Deity.Genbu, Deity.Kyuchi, Deity.Kyuten,
    ];

    // 地盤干 sequence (六儀 then 三奇): 戊己庚辛壬癸丁丙乙.
    private static readonly Stem[] DiPanSequence =
    [
        Stem.Tsuchinoe, Stem.Tsuchinoto, Stem.Kanoe, Stem.Kanoto,
        Stem.Mizunoe, Stem.Mizunoto, Stem.Hinoto, Stem.Hinoe, Stem.Kinoto,
    ];

    // Home star of each outer palace; 天禽 (中宮) has no entry.
    internal static readonly Dictionary<Palace, Star> StarHome = new()
    {
        [Palace.Kan1] = Star.Tenpo, [Palace.Kon2] = Star.Tenzei, [Palace.Shin3] = Star.Tensho,
        [Palace.Son4] = Star.Tenpu, [Palace.Ken6] = Star.Tenshin, [Palace.Da7] = Star.Tenchu,
        [Palace.Gon8] = Star.Tennin, [Palace.Ri9] = Star.Tenei,
    };

    /// <summary>
    /// Home door of each outer palace; there is no 中宮 entry, so every door lookup first replaces 中宮
    /// with 坤2.
    /// </summary>
    internal static readonly Dictionary<Palace, Door> DoorHome = new()
    {
        [Palace.Kan1] = Door.Kyu, [Palace.Gon8] = Door.Sei, [Palace.Shin3] = Door.Sho,
        [Palace.Son4] = Door.To, [Palace.Ri9] = Door.Kei, [Palace.Kon2] = Door.Shi,
        [Palace.Da7] = Door.Kyo, [Palace.Ken6] = Door.Kai,
    };

    // Key 支 -> 馬星 branch.
    private static readonly Dictionary<Branch, Branch> MaStarTable = new()
    {
        [Branch.Saru] = Branch.Tora, [Branch.Ne] = Branch.Tora, [Branch.Tatsu] = Branch.Tora,
        [Branch.Tora] = Branch.Saru, [Branch.Uma] = Branch.Saru, [Branch.Inu] = Branch.Saru,
        [Branch.I] = Branch.Mi, [Branch.U] = Branch.Mi, [Branch.Hitsuji] = Branch.Mi,
        [Branch.Mi] = Branch.I, [Branch.Tori] = Branch.I, [Branch.Ushi] = Branch.I,
    };

    private readonly IKimonCalendar _calendar;
    private readonly KyokusuTable _kyokusu;
    private readonly XunTable _xun;

    /// <summary>
    /// The calendar is supplied by the caller; both lookup tables are read from their CSV files
    /// once, here.
    /// </summary>
    public KimonChartCalculator(IKimonCalendar calendar, string kyokusuCsvPath, string xunCsvPath)
    {
        _calendar = calendar;
        _kyokusu = new KyokusuTable(kyokusuCsvPath);
        _xun = new XunTable(xunCsvPath);
    }

    public KimonChart Calculate(DateTime momentJst, BanKind kind, KimonProfile profile)
    {
        var pillars = _calendar.GetFourPillars(momentJst, profile.DayBoundary);
        var solarTerm = _calendar.GetSolarTerm(momentJst);
        var futou = _calendar.GetFuTou(pillars.Day);
        var yuan = YuanOf(futou.Branch);
        // The term id comes from the calendar's name-to-id map, so the 局数 table must be keyed by
        // the same ids.
        var kyokusu = _kyokusu.Lookup(solarTerm.TermId, yuan);

        // 時盤 uses the hour pillar, 日盤 the day pillar.
        var relevantPillar = kind == BanKind.Toki ? pillars.Hour : pillars.Day;
        // Stem difference taken mod 10; example: day stem index 2 and hour stem index 8 give (8 -
        // 2 + 10) % 10 = 6, so the flag is set.
        bool isGofuguji = (pillars.Hour.Stem - pillars.Day.Stem + 10) % 10 == 6;

        return BuildBoard(kind, momentJst, pillars, solarTerm, futou, yuan, kyokusu.Dun, kyokusu.Ju, relevantPillar, isGofuguji, profile);
    }

    /// <summary>
    /// Core board construction given an explicit relevant pillar.
    /// </summary>
    internal KimonChart BuildBoard(
        BanKind kind,
        DateTime momentJst,
        FourPillars pillars,
        SolarTermInfo solarTerm,
        GanZhi futou,
        Yuan yuan,
        Dun dun,
        int ju,
        GanZhi relevantPillar,
        bool isGofuguji,
        KimonProfile profile)
    {
        // The key of each entry is a palace number cast to Palace, so the code treats Palace
        // values as the numbers 1–9.
        var diPan = BuildDiPan(ju, dun);

        // 旬首 index: the pillar's own 60干支 index rounded down to a multiple of 10.
        int xunPillarIndex = relevantPillar.SexagenaryIndex / 10 * 10;
        // Example: index 37 gives 旬首 index 30, and 37 - 30 = 7 is later the pillar's offset jo
        // within the 旬.
        var xun = _xun.Lookup(xunPillarIndex);
        var giStem = xun.Gi;
        // 直符 palace: where the 遁干 sits in the 地盤 (may be 中宮).
        var chokufuTarget = FindPalaceOf(diPan, giStem);
        bool isChuguKyogu = chokufuTarget == Palace.Chu5;

        // A 甲 pillar stem keeps the 直符 on its own palace.
        bool isFukugin = relevantPillar.Stem == Stem.Kinoe;
        // 甲 is not in the 地盤 sequence, so FindPalaceOf would throw for it; a 甲 pillar uses the 直符
        // palace instead, which makes the shift zero.
        var pillarPalace = isFukugin ? chokufuTarget : FindPalaceOf(diPan, relevantPillar.Stem);
        // 中宮 borrows 坤2 on both ends of the rotation.
        var starTarget = pillarPalace == Palace.Chu5 ? Palace.Kon2 : pillarPalace;
        var starSource = chokufuTarget == Palace.Chu5 ? Palace.Kon2 : chokufuTarget;
        // Example: 直符 palace Kan1 (ring index 0) and pillar stem in Ri9 (ring index 4) give a
        // shift of 4, so every outer star and stem moves four ring places.
        int starShift = Mod8(RingIndex(Ring8, starTarget) - RingIndex(Ring8, starSource));

        var stars = new Dictionary<Palace, Star>();
        var tianPanLists = new Dictionary<Palace, List<Stem>>();
        // The shift is a one-to-one ring rotation, so every outer palace gets exactly one star and
        // one 天盤 stem before 中宮's stem is added.
        foreach (var home in Ring8)
        {
            var ringPos = Ring8[Mod8(RingIndex(Ring8, home) + starShift)];
            stars[ringPos] = StarHome[home];

            if (!tianPanLists.TryGetValue(ringPos, out var stemsList)) { stemsList = []; tianPanLists[ringPos] = stemsList; }
            stemsList.Add(diPan[home]);
        }

        // 天禽 rides with 坤's star; 中宮's 地盤干 goes first in that palace.
        var chinYadorePalace = Ring8[Mod8(RingIndex(Ring8, Palace.Kon2) + starShift)];
        // Inserting at position 0 puts 中宮's 地盤干 ahead of the stem that already landed in that
        // palace, so one palace holds two stems.
        tianPanLists[chinYadorePalace].Insert(0, diPan[Palace.Chu5]);
        var tianPan = new Dictionary<Palace, IReadOnlyList<Stem>>();
        foreach (var kv in tianPanLists)
        {
            tianPan[kv.Key] = kv.Value;
        }

        var zhiFuStar = chokufuTarget == Palace.Chu5 ? Star.Tenkin : StarHome[chokufuTarget];
        // The 直符 star is shown on the pillar's palace, with 中宮 already replaced by 坤2.
        var zhiFu = (zhiFuStar, starTarget);

        // 直使: the door of the 直符 palace, walked numerically by the pillar's
        // offset within its 旬 (a landing on 中宮 is shown at 坤).
        var doorSource = chokufuTarget == Palace.Chu5 ? Palace.Kon2 : chokufuTarget;
        var chokushiDoor = DoorHome[doorSource];
        var walkStart = chokufuTarget == Palace.Chu5 && profile.ZhiShiOrigin == ZhiShiCountOrigin.YadorePalace
            ? Palace.Kon2
            : chokufuTarget;
        int jo = relevantPillar.SexagenaryIndex - xunPillarIndex;
        // Counts through all nine palace numbers, 中宮 included. Example: start Kan1 and jo 3 give
        // palace 4 in 陽遁, and Mod1To9(1 - 3) = 7 in 陰遁.
        var walkedPalace = WalkNumeric(walkStart, jo, dun);
        var chokushiPalace = walkedPalace == Palace.Chu5 ? Palace.Kon2 : walkedPalace;
        var chokushi = (chokushiDoor, chokushiPalace);

        int doorSourceIndex = RingIndex(Ring8, doorSource);
        int chokushiIndex = RingIndex(Ring8, chokushiPalace);
        bool walkReverse = profile.DoorFollow == DoorFollowMode.ReverseInYin && dun == Dun.Yin;

        var doors = new Dictionary<Palace, Door>();
        foreach (var home in Ring8)
        {
            int homeIndex = RingIndex(Ring8, home);
            // In both branches the door from doorSource lands on chokushiIndex. The forward branch
            // moves every door by the same offset, and the reverse branch mirrors the others so
            // they run the opposite way round.
            int targetIndex = walkReverse
                ? Mod8(doorSourceIndex + chokushiIndex - homeIndex)
                : Mod8(homeIndex + (chokushiIndex - doorSourceIndex));
            doors[Ring8[targetIndex]] = DoorHome[home];
        }

        // 八神: 直符 sits where the 直符 star lands, then around the ring.
        int chifuRingIndex = Array.IndexOf(DeityRing, starTarget);
        int signDeity = dun == Dun.Yang ? -1 : 1;
        var deities = new Dictionary<Palace, Deity>();
        for (int i = 0; i < DeitySequence.Length; i++)
        {
            deities[DeityRing[Mod8(chifuRingIndex + signDeity * i)]] = DeitySequence[i];
        }

        // The table has an entry for all twelve branches, so this lookup cannot miss.
        var maStar = MaStarTable[relevantPillar.Branch];
        // The two empty branches are taken from the 符頭 pillar, not from the hour or day pillar.
        var futouXun = _xun.Lookup(futou.SexagenaryIndex / 10 * 10);
        IReadOnlyList<Branch> kongWang = [futouXun.Kong1, futouXun.Kong2];

        return new KimonChart
        {
            Kind = kind,
            Moment = momentJst,
            Pillars = pillars,
            SolarTerm = solarTerm,
            Dun = dun,
            JuNumber = ju,
            Yuan = yuan,
            FuTou = futou,
            XunshuGi = giStem,
            DiPan = diPan,
            TianPan = tianPan,
            Stars = stars,
            ChinYadorePalace = chinYadorePalace,
            Doors = doors,
            Deities = deities,
            ZhiFu = zhiFu,
            ZhiShi = chokushi,
            IsChuguKyogu = isChuguKyogu,
            KongWang = kongWang,
            MaStar = maStar,
            IsFukugin = isFukugin,
            IsGofuguji = isGofuguji,
        };
    }

    /// <summary>
    /// 地盤: walk the numeric ring (1..9) starting from 局数 and assign the
    /// 十干 sequence — gives the 地盤干 for each palace, 中宮 included.
    /// </summary>
    internal static IReadOnlyDictionary<Palace, Stem> BuildDiPan(int ju, Dun dun)
    {
        // Nine stems over nine numbers, each palace once. Example: 局数 3 in 陽遁 uses palaces 3, 4,
        // …, 9, 1, 2, and in 陰遁 3, 2, 1, 9, 8, …, 4.
        var dict = new Dictionary<Palace, Stem>();
        for (int i = 0; i < DiPanSequence.Length; i++)
        {
            int palaceNumber = dun == Dun.Yang ? Mod1To9(ju + i) : Mod1To9(ju - i);
            dict[(Palace)palaceNumber] = DiPanSequence[i];
        }
        return dict;
    }

    /// <summary>
    /// Walks forward in 陽遁 and backward in 陰遁, wrapping within 1..9.
    /// </summary>
    private static Palace WalkNumeric(Palace start, int steps, Dun dun)
    {
        int signed = dun == Dun.Yang ? steps : -steps;
        return (Palace)Mod1To9((int)start + signed);
    }

    /// <summary>
    /// Throws for a stem absent from the 地盤, which is only 甲, since every other stem is placed
    /// once.
    /// </summary>
    private static Palace FindPalaceOf(IReadOnlyDictionary<Palace, Stem> diPan, Stem stem)
    {
        foreach (var kv in diPan)
        {
            if (kv.Value == stem) return kv.Key;
        }
        throw new InvalidOperationException($"Stem {stem} not found in DiPan.");
    }

    /// <summary>
    /// Only the twelve branches are accepted; any other value throws.
    /// </summary>
    private static Yuan YuanOf(Branch futouBranch) => futouBranch switch
    {
        Branch.Ne or Branch.U or Branch.Uma or Branch.Tori => Yuan.Upper,
        Branch.Tora or Branch.Mi or Branch.Saru or Branch.I => Yuan.Middle,
        Branch.Ushi or Branch.Tatsu or Branch.Hitsuji or Branch.Inu => Yuan.Lower,
        _ => throw new ArgumentOutOfRangeException(nameof(futouBranch)),
    };

    private static int RingIndex(Palace[] ring, Palace palace) => Array.IndexOf(ring, palace);

    private static int Mod8(int value) => ((value % 8) + 8) % 8;
    /// <summary>
    /// Wraps into 1..9 rather than 0..8; examples: 10 gives 1, 0 gives 9, -2 gives 7.
    /// </summary>
    private static int Mod1To9(int value) => ((value - 1) % 9 + 9) % 9 + 1;

    private static int Mod(int value, int divisor) => ((value % divisor) + divisor) % divisor;
}
