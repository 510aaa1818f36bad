/*
 * Builds a reading for each palace key of KimonChartCalculator.DoorHome. For each palace it picks
 * a heaven and an earth stem, builds a pairing id, and derives four flags from fixed lookup
 * tables. It then passes these to DetectPalaceKakkyoku, which returns an ordered list of pattern
 * ids. Chart-wide ids come straight from two chart flags. The pairing table is loaded once in the
 * constructor, and Analyze only reads from it and from the chart.
 */
using KimonPro.Core.Domain;
using KimonPro.Rulesets;

namespace KimonPro.Core.Services;

public sealed class KimonAnalyzer : IKimonAnalyzer
{
    private readonly JikkanKokuoTable _jikkanKokuo;

    public KimonAnalyzer(string jikkanKokuoCsvPath)
    {
        // Construction fails at once if the pairing master is missing or incomplete, because the
        // table constructor throws.
        _jikkanKokuo = new JikkanKokuoTable(jikkanKokuoCsvPath);
    }

    public KimonAnalysis Analyze(KimonChart chart, KimonProfile profile)
    {
        // pGi is the palace whose earth-plate stem equals XunshuGi. FindPalaceOf throws if no
        // palace holds it.
        var pGi = FindPalaceOf(chart.DiPan, chart.XunshuGi);
        var readings = new List<PalaceReading>();

        foreach (var palace in KimonChartCalculator.DoorHome.Keys)
        {
            var diStem = chart.DiPan[palace];
            var tianList = chart.TianPan[palace];
            // The last heaven-plate stem is the primary one, and the first is the secondary one
            // only when there are two or more. An empty list throws.
            var primaryTianStem = tianList[^1];
            var secondaryTianStem = tianList.Count > 1 ? tianList[0] : (Stem?)null;

            // Kinoe replaces the heaven stem at the ZhiFu palace and the earth stem at pGi, so a
            // palace that is both reads Kinoe over Kinoe.
            var heavenStem = palace == chart.ZhiFu.Palace ? Stem.Kinoe : primaryTianStem;
            var earthStem = palace == pGi ? Stem.Kinoe : diStem;
            var jkId = _jikkanKokuo.IdOf(heavenStem, earthStem);

            var door = chart.Doors[palace];
            // Monpaku holds when the door's element overcomes the palace's element. For example, a
            // Kyu door is Water, Water overcomes Fire, so the flag is true in Ri9. Both tables
            // must contain the door and the palace, or the indexer throws.
            var isMonpaku = Kokusu[DoorElement[door]] == PalaceElement[palace];
            // Gekikei is tested on the earth-plate stem; stems absent from GekikeiPalace never
            // qualify.
            var isGekikei = GekikeiPalace.TryGetValue(diStem, out var gekiPp) && gekiPp == palace;
            var isNyubo = IsNyubo(palace, primaryTianStem, secondaryTianStem);
            // Each KongWang branch is mapped to a palace, and the flag is set if any of them lands
            // here.
            var isKuBo = chart.KongWang.Any(b => BaguaBranchMap.BranchToPalace[b] == palace);

            var kakkyoku = DetectPalaceKakkyoku(
                chart, palace, pGi, primaryTianStem, secondaryTianStem, diStem,
                isMonpaku, isGekikei, isNyubo);

            readings.Add(new PalaceReading
            {
                Palace = palace,
                JikkanKokuoId = jkId,
                KakkyokuIds = kakkyoku,
                IsMonpaku = isMonpaku,
                IsGekikei = isGekikei,
                IsNyubo = isNyubo,
                IsKuBo = isKuBo
            });
        }

        var globals = new List<string>();
        if (chart.IsFukugin)
        {
            globals.Add("fukugin_zenkyoku");
        }

        if (chart.IsGofuguji)
        {
            globals.Add("gofuguji");
        }

        return new KimonAnalysis
        {
            Chart = chart,
            Palaces = readings,
            GlobalKakkyokuIds = globals
        };
    }

    // ---- 入墓 ----
    private static bool IsNyubo(Palace palace, Stem primaryHeaven, Stem? secondaryHeaven)
    {
        // Either heaven stem counts when NyuboPalace maps it to this palace; the earth stem is not
        // checked.
        if (NyuboPalace.TryGetValue(primaryHeaven, out var pp) && pp == palace)
        {
            return true;
        }

        return secondaryHeaven is { } sh && NyuboPalace.TryGetValue(sh, out var sp) && sp == palace;
    }

    // ---- 内局格 ----
    private static IReadOnlyList<string> DetectPalaceKakkyoku(
        KimonChart chart,
        Palace p,
        Palace pGi,
        Stem primaryHeaven,
        Stem? secondaryHeaven,
        Stem earth,
        bool isMonpaku,
        bool isGekikei,
        bool isNyubo)
    {
        // The pattern checks below apply to both heaven stems through this array, while the stem
        // repetition test further down uses the primary stem only.
        var heavenStems = secondaryHeaven is { } s2
            ? new[] { primaryHeaven, s2 }
            : new[] { primaryHeaven };

        var list = new List<string>();

        if (p == chart.ZhiFu.Palace && earth == Stem.Hinoe)
        {
            list.Add("seiryu_henshu");
        }

        if (p == pGi && Array.IndexOf(heavenStems, Stem.Hinoe) >= 0)
        {
            list.Add("hicho_tekketsu");
        }

        if (p == chart.ZhiShi.Palace
            && Array.IndexOf(heavenStems, Stem.Hinoto) >= 0
            && chart.ZhiShi.Mon is Door.Kyu or Door.Sei or Door.Kai)
        {
            list.Add("gyokujo_shumon");
        }

        foreach (var st in heavenStems)
        {
            var isTokushi = (st == Stem.Kinoto && earth is Stem.Tsuchinoto or Stem.Kanoto)
                || (st == Stem.Hinoe && earth is Stem.Tsuchinoe or Stem.Kanoe)
                || (st == Stem.Hinoto && earth is Stem.Mizunoe or Stem.Mizunoto);
            // The Contains guards keep each id to a single entry when both heaven stems match. For
            // example, Kinoto over Kanoto adds sanki_tokushi and also seiryu_toso, because both
            // conditions hold.
            if (isTokushi && !list.Contains("sanki_tokushi"))
            {
                list.Add("sanki_tokushi");
            }

            if (st == Stem.Kinoto && earth == Stem.Kanoto && !list.Contains("seiryu_toso"))
            {
                list.Add("seiryu_toso");
            }

            if (st == Stem.Kanoto && earth == Stem.Kinoto && !list.Contains("byakko_shokyo"))
            {
                list.Add("byakko_shokyo");
            }

            if (st == Stem.Hinoto && earth == Stem.Mizunoto && !list.Contains("suzaku_toko"))
            {
                list.Add("suzaku_toko");
            }

            if (st == Stem.Mizunoto && earth == Stem.Hinoto && !list.Contains("toda_yokyo"))
            {
                list.Add("toda_yokyo");
            }
        }

        var hasSanki = Array.Exists(heavenStems, h => h is Stem.Kinoto or Stem.Hinoe or Stem.Hinoto);
        // The door and deity patterns are tested only when the chart has both a door and a deity
        // for this palace. The switch below adds at most one id.
        if (chart.Doors.TryGetValue(p, out var paldoor) && chart.Deities.TryGetValue(p, out var paldei))
        {
            if (paldoor is Door.Kyu or Door.Sei or Door.Kai && hasSanki)
            {
                switch (paldei)
                {
                    case Deity.Taion:
                        list.Add("shinsa");
                        break;
                    case Deity.Kyuchi:
                        list.Add("jusa");
                        break;
                    case Deity.Rikugo:
                        list.Add("kyusa");
                        break;
                }
            }

            if (paldoor == Door.Kei && paldei == Deity.Kyuten && hasSanki)
            {
                list.Add("tenka");
            }

            if (paldoor == Door.To && paldei is Deity.Taion or Deity.Rikugo or Deity.Kyuchi)
            {
                if (Array.Exists(heavenStems, h => h is Stem.Hinoto or Stem.Tsuchinoto or Stem.Mizunoto))
                {
                    list.Add("chika");
                }
            }

            if (paldoor == Door.Kyo && paldei is Deity.Chifu or Deity.Rikugo or Deity.Kyuten)
            {
                if (Array.Exists(heavenStems, h => h is Stem.Mizunoe or Stem.Mizunoto))
                {
                    list.Add("jinka");
                }
            }

            if (paldoor == Door.Sho && paldei is Deity.Rikugo or Deity.Kyuchi)
            {
                if (Array.Exists(heavenStems, h => h is Stem.Hinoto or Stem.Tsuchinoto or Stem.Mizunoto))
                {
                    list.Add("shinka");
                }
            }

            if (paldoor == Door.Shi && paldei is Deity.Taion or Deity.Kyuchi)
            {
                if (Array.Exists(heavenStems, h => h is Stem.Hinoto or Stem.Tsuchinoto or Stem.Mizunoto))
                {
                    list.Add("kika");
                }
            }
        }

        // hangin_kan needs both stems in GiImpliedBranch and their implied branches six apart. For
        // example, a difference of -6 normalises to 6.
        if (primaryHeaven == earth)
        {
            list.Add("fukugin_kan");
        }
        else if (GiImpliedBranch.TryGetValue(primaryHeaven, out var bHeaven)
                 && GiImpliedBranch.TryGetValue(earth, out var bEarth)
                 && Mod12((int)bHeaven - (int)bEarth) == 6)
        {
            list.Add("hangin_kan");
        }

        // The door's home palace is found by a reverse search of DoorHome. The id is fukugin_mon
        // when the door sits at home and hangin_mon when it sits opposite; stars are tested the
        // same way against StarHome below.
        var origDoorPalace = ReverseLookup(KimonChartCalculator.DoorHome, chart.Doors[p]);
        if (origDoorPalace == p)
        {
            list.Add("fukugin_mon");
        }
        else if (Opposite(origDoorPalace) == p)
        {
            list.Add("hangin_mon");
        }

        var origStarPalace = ReverseLookup(KimonChartCalculator.StarHome, chart.Stars[p]);
        if (origStarPalace == p)
        {
            list.Add("fukugin_sei");
        }
        else if (Opposite(origStarPalace) == p)
        {
            list.Add("hangin_sei");
        }

        // These ids repeat the flags computed in Analyze, so they always come after the pattern
        // ids above.
        if (isGekikei)
        {
            list.Add("rokugi_gekikei");
        }

        if (isNyubo)
        {
            list.Add("sanki_nyubo");
        }

        if (isMonpaku)
        {
            list.Add("monpaku");
        }

        return list;
    }

    /// <summary>
    /// Returns the first matching key in dictionary enumeration order, and throws when no entry
    /// matches.
    /// </summary>
    private static Palace ReverseLookup<TValue>(Dictionary<Palace, TValue> map, TValue value)
    {
        foreach (var kv in map)
        {
            if (EqualityComparer<TValue>.Default.Equals(kv.Value, value))
            {
                return kv.Key;
            }
        }

        throw new InvalidOperationException($"Value {value} not found in map.");
    }

    /// <summary>
    /// Pairs underlying values that sum to 10; for example, 1 maps to 9, 3 maps to 7, and 5 maps to
    /// itself.
    /// </summary>
    private static Palace Opposite(Palace p) => (Palace)(10 - (int)p);

    private static Palace FindPalaceOf(IReadOnlyDictionary<Palace, Stem> diPan, Stem stem)
    {
        foreach (var kv in diPan)
        {
            if (kv.Value == stem)
            {
                return kv.Key;
            }
        }

        throw new InvalidOperationException($"Stem {stem} not found in DiPan.");
    }

    /// <summary>
    /// C# % keeps the dividend's sign, so adding 12 and reducing again keeps the result in 0–11; -6
    /// gives 6, and 14 gives 2.
    /// </summary>
    private static int Mod12(int value) => ((value % 12) + 12) % 12;

    private enum Element
    {
        Water,
        Wood,
        Earth,
        Metal,
        Fire
    }

    private static readonly Dictionary<Palace, Element> PalaceElement = new()
    {
        [Palace.Kan1] = Element.Water,
        [Palace.Kon2] = Element.Earth,
        [Palace.Shin3] = Element.Wood,
        [Palace.Son4] = Element.Wood,
        [Palace.Ken6] = Element.Metal,
        [Palace.Da7] = Element.Metal,
        [Palace.Gon8] = Element.Earth,
        [Palace.Ri9] = Element.Fire
    };

    private static readonly Dictionary<Door, Element> DoorElement = new()
    {
        [Door.Kyu] = Element.Water,
        [Door.Kei] = Element.Fire,
        [Door.Sei] = Element.Earth,
        [Door.Shi] = Element.Earth,
        [Door.Sho] = Element.Wood,
        [Door.To] = Element.Wood,
        [Door.Kyo] = Element.Metal,
        [Door.Kai] = Element.Metal
    };

    // 剋し (X剋Y)
    private static readonly Dictionary<Element, Element> Kokusu = new()
    {
        [Element.Wood] = Element.Earth,
        [Element.Earth] = Element.Water,
        [Element.Water] = Element.Fire,
        [Element.Fire] = Element.Metal,
        [Element.Metal] = Element.Wood
    };

    /// <summary>
    /// Keyed by the earth-plate stem. Mizunoe and Mizunoto share Son4.
    /// </summary>
    private static readonly Dictionary<Stem, Palace> GekikeiPalace = new()
    {
        [Stem.Tsuchinoe] = Palace.Shin3,
        [Stem.Tsuchinoto] = Palace.Kon2,
        [Stem.Kanoe] = Palace.Gon8,
        [Stem.Kanoto] = Palace.Ri9,
        [Stem.Mizunoe] = Palace.Son4,
        [Stem.Mizunoto] = Palace.Son4
    };

    private static readonly Dictionary<Stem, Palace> NyuboPalace = new()
    {
        [Stem.Kinoto] = Palace.Kon2,
        [Stem.Hinoe] = Palace.Ken6,
        [Stem.Hinoto] = Palace.Gon8
    };

    /// <summary>
    /// Kinoe, Kinoto, Hinoe and Hinoto are absent, so a pair that involves any of them can never be
    /// hangin_kan.
    /// </summary>
    private static readonly Dictionary<Stem, Branch> GiImpliedBranch = new()
    {
        [Stem.Tsuchinoe] = Branch.Ne,
        [Stem.Tsuchinoto] = Branch.Inu,
        [Stem.Kanoe] = Branch.Saru,
        [Stem.Kanoto] = Branch.Uma,
        [Stem.Mizunoe] = Branch.Tatsu,
        [Stem.Mizunoto] = Branch.Tora
    };
}
