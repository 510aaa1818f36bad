/*
 * Turns a calculated chart into a structured reading document and a flat text summary. Compose
 * drives the flow: it asks the chart calculator for the board at the requested moment, passes that
 * board to the analyzer, and then hands both to section builders that only score and phrase the
 * results. Display names and master reading texts all come from the text repository. A per-palace
 * lookup of the analysis is built once and shared by the palace and theme builders. Theme and
 * direction levels come from numeric scores mapped onto fixed bands, and missing master texts fall
 * back to readable placeholder strings or raw enum names.
 */
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Text;
using KimonPro.Text.Models;

namespace KimonPro.Application.Readings;

/// <summary>寄門盤の鑑定本文を組み立てる。盤面計算・判定は委譲し、ここでは文章化だけ。</summary>
public sealed class KimonReadingComposer
{
    /// <summary>
    /// Calculation and judgement are delegated to these four services; the composer only scores and
    /// phrases their results, and _text is the single source of names and master reading texts.
    /// </summary>
    private readonly IKimonChartCalculator _chartCalculator;
    private readonly IKimonAnalyzer _analyzer;
    private readonly IHoiScorer _hoiScorer;
    private readonly ITakujitsuScanner _takujitsuScanner;
    private readonly KimonTextRepository _text;

    /// <summary>
    /// Fixed list and order of purposes for the best-direction sections; each entry yields exactly
    /// one section, in this order.
    /// </summary>
    private static readonly IReadOnlyList<HoiPurpose> AllPurposes = Enum.GetValues<HoiPurpose>();

    public KimonReadingComposer(
        IKimonChartCalculator chartCalculator,
        IKimonAnalyzer analyzer,
        IHoiScorer hoiScorer,
        ITakujitsuScanner takujitsuScanner,
        KimonTextRepository text)
    {
        _chartCalculator = chartCalculator;
        _analyzer = analyzer;
        _hoiScorer = hoiScorer;
        _takujitsuScanner = takujitsuScanner;
        _text = text;
    }

    /// <summary>
    /// The chart must be calculated before analysis because the analyzer reads it. ToDictionary
    /// throws if the analysis lists a palace twice, and later lookups throw if a palace that has a
    /// door has no reading.
    /// </summary>
    public KimonReadingDocument Compose(KimonReadingRequest request)
    {
        var chart = _chartCalculator.Calculate(request.MomentJst, request.Kind, request.Profile);
        var analysis = _analyzer.Analyze(chart, request.Profile);
        var readingByPalace = analysis.Palaces.ToDictionary(p => p.Palace);

        var subject = new KimonSubject(
            request.DisplayName, request.CustomerId, request.MomentJst,
            request.Kind, request.Profile.Id, request.PrimaryPurpose);

        // Sections are built independently from the same chart and analysis, so their order here
        // does not matter. The date-picking section is null unless both range ends are given.
        return new KimonReadingDocument
        {
            Subject = subject,
            ProfileDisplayName = request.Profile.DisplayName,
            Chart = chart,
            Analysis = analysis,
            Overview = BuildOverview(chart),
            Palaces = BuildPalaceSections(chart, readingByPalace),
            GlobalKakkyoku = ResolveKakkyoku(analysis.GlobalKakkyokuIds),
            Themes = BuildThemeSections(chart, analysis, readingByPalace),
            HoiNav = BuildHoiNavSections(chart),
            Takujitsu = BuildTakujitsuSection(request),
            AiSummary = BuildAiSummary(chart, analysis),
        };
    }

    /// <summary>
    /// Special-time notes are added in a fixed order (IsFukugin, IsGofuguji, IsChuguKyogu), and the
    /// list stays empty when none apply.
    /// </summary>
    private KimonOverviewSection BuildOverview(KimonChart chart)
    {
        var flags = new List<string>();
        if (chart.IsFukugin)
            flags.Add("この時刻は六甲時にあたり、盤全体が伏吟（変化に乏しく現状維持が向く時間帯）です。");
        if (chart.IsGofuguji)
            flags.Add("この時刻は五不遇時（時干が日干を剋す、重要な決断を控えたい時間帯）にあたります。");
        if (chart.IsChuguKyogu)
            flags.Add("旬首の儀が中宮にあたるため、坤二宮への寄宮処理が発生しています。");

        return new KimonOverviewSection
        {
            Kind = chart.Kind,
            MomentJst = chart.Moment,
            SolarTermName = chart.SolarTerm.TermName,
            Dun = chart.Dun,
            JuNumber = chart.JuNumber,
            Yuan = chart.Yuan,
            FuTouKanji = KanjiText.ToKanji(chart.FuTou),
            XunshuGiKanji = KanjiText.ToKanji(chart.XunshuGi),
            ZhiFuText = $"{ZhiFuStarLabel(chart.ZhiFu.Hoshi)}・{KimonTextKeys.KanjiName(chart.ZhiFu.Palace)}（{KimonTextKeys.DirectionName(chart.ZhiFu.Palace)}）",
            ZhiShiText = $"{DoorDisplayName(chart.ZhiShi.Mon)}・{KimonTextKeys.KanjiName(chart.ZhiShi.Palace)}（{KimonTextKeys.DirectionName(chart.ZhiShi.Palace)}）",
            SpecialFlagTexts = flags,
        };
    }

    /// <summary>値符が天禽のときは寄宮の伝統形として固定の表記を返す。</summary>
    private string ZhiFuStarLabel(Star star) =>
        star == Star.Tenkin ? "天禽(禽芮)" : StarDisplayName(star);

    /// <summary>
    /// Builds one section per palace that has a door, so every such palace must also have a star, a
    /// deity, heaven and earth stems and a reading, or an indexer throws.
    /// </summary>
    private IReadOnlyList<KimonPalaceSection> BuildPalaceSections(
        KimonChart chart, IReadOnlyDictionary<Palace, PalaceReading> readingByPalace)
    {
        var sections = new List<KimonPalaceSection>();
        // Casting to int orders sections by the palace enum values rather than by dictionary
        // order.
        foreach (var palace in chart.Doors.Keys.OrderBy(p => (int)p))
        {
            var reading = readingByPalace[palace];
            var star = chart.Stars[palace];
            var door = chart.Doors[palace];
            var deity = chart.Deities[palace];

            // The heaven plate can hold more than one stem per palace; these are joined with a
            // slash, so two stems give "X/Y".
            var heavenStemKanji = string.Join("/", chart.TianPan[palace].Select(KanjiText.ToKanji));
            var earthStemKanji = KanjiText.ToKanji(chart.DiPan[palace]);

            // A master miss yields null, which leaves the section's name and meaning null and
            // drops the stem-response sentence from the narrative.
            var jikkan = FindJikkanKokuo(reading.JikkanKokuoId);
            var kakkyoku = ResolveKakkyoku(reading.KakkyokuIds);

            sections.Add(new KimonPalaceSection
            {
                Palace = palace,
                PalaceNameKanji = KimonTextKeys.KanjiName(palace),
                DirectionName = KimonTextKeys.DirectionName(palace),
                Star = star,
                StarName = StarDisplayName(star),
                Door = door,
                DoorName = DoorDisplayName(door),
                Deity = deity,
                DeityName = DeityDisplayName(deity),
                HeavenStemKanji = heavenStemKanji,
                EarthStemKanji = earthStemKanji,
                JikkanKokuoName = jikkan?.Name,
                JikkanKokuoMeaning = jikkan?.Meaning,
                Kakkyoku = kakkyoku,
                IsMonpaku = reading.IsMonpaku,
                IsGekikei = reading.IsGekikei,
                IsNyubo = reading.IsNyubo,
                IsKuBo = reading.IsKuBo,
                ReadingText = BuildPalaceNarrative(chart, palace, star, door, deity, jikkan, kakkyoku, reading),
            });
        }
        return sections;
    }

    /// <summary>
    /// Sentences are appended in a fixed order: placement, lodging note, stem response, patterns,
    /// flags. Each optional part is skipped entirely rather than left as an empty sentence.
    /// </summary>
    private string BuildPalaceNarrative(
        KimonChart chart, Palace palace, Star star, Door door, Deity deity,
        JikkanKokuoEntry? jikkan, IReadOnlyList<KimonKakkyokuText> kakkyoku, PalaceReading reading)
    {
        var sb = new System.Text.StringBuilder();
        sb.Append($"{KimonTextKeys.KanjiName(palace)}（{KimonTextKeys.DirectionName(palace)}）には{StarDisplayName(star)}・{DoorDisplayName(door)}・{DeityDisplayName(deity)}が配置されています。");

        // Only the palace recorded as ChinYadorePalace gets the note that 天禽 lodges here together
        // with 天芮.
        if (palace == chart.ChinYadorePalace)
            sb.Append("この宮は天禽星の寄宮でもあり、天芮星と同宮で運行します。");

        if (jikkan is not null)
            sb.Append($"天盤と地盤の十干剋応は「{jikkan.Name}」（{jikkan.Rank}）で、{jikkan.Meaning}");

        if (kakkyoku.Count > 0)
            sb.Append($"この宮では{string.Join("・", kakkyoku.Select(k => k.Name))}が成立しています。");

        var flagNote = FlagNote(reading);
        if (flagNote.Length > 0)
            sb.Append($"また、{flagNote}");

        return sb.ToString();
    }

    /// <summary>
    /// Returns an empty string when no flag is set, which the narrative uses to skip the trailing
    /// clause. With IsGekikei and IsKuBo both set, for example, the two labels are joined with ・
    /// and a single closing phrase is added.
    /// </summary>
    private static string FlagNote(PalaceReading reading)
    {
        var parts = new List<string>();
        if (reading.IsMonpaku) parts.Add("門迫（門の勢いが本来より弱まる状態）");
        if (reading.IsGekikei) parts.Add("六儀撃刑");
        if (reading.IsNyubo) parts.Add("三奇入墓");
        if (reading.IsKuBo) parts.Add("空亡宮");
        return parts.Count > 0 ? string.Join("・", parts) + "に該当します。" : string.Empty;
    }

    /// <summary>
    /// Keeps input order and produces one output per id. An id not found in master becomes a
    /// placeholder whose id and name are both the raw id and whose kind is 不明, so callers never see
    /// null.
    /// </summary>
    private IReadOnlyList<KimonKakkyokuText> ResolveKakkyoku(IReadOnlyList<string> ids) =>
        ids.Select(id =>
        {
            var entry = _text.FindKakkyoku(id);
            return entry is null
                ? new KimonKakkyokuText(id, id, "不明", "この格局の解説文がmasterに見つかりませんでした。")
                : new KimonKakkyokuText(entry.Id, entry.Name, entry.Kind, entry.Meaning);
        }).ToList();

    /// <summary>
    /// Linear search by key: the first match wins, and null means there is no text.
    /// </summary>
    private JikkanKokuoEntry? FindJikkanKokuo(string id) =>
        _text.JikkanKokuo.FirstOrDefault(e => e.Key == id);

    // ---- テーマ ----

    private IReadOnlyList<KimonThemeSection> BuildThemeSections(
        KimonChart chart, KimonAnalysis analysis, IReadOnlyDictionary<Palace, PalaceReading> readingByPalace)
    {
        // Enumerable.Average throws on an empty sequence, so the chart must have at least one door
        // palace. The same base applies to every theme.
        var baseScore = chart.Doors.Keys.Average(p => PalaceScore(chart, readingByPalace, p));
        // Each global pattern found in master counts +2 if its kind is 吉格 and -2 if it is 凶格.
        // Unknown ids and other kinds add 0, so two 吉格 and one 凶格 give +2.
        var globalKakkyokuScore = analysis.GlobalKakkyokuIds.Sum(id => _text.FindKakkyoku(id)?.Kind switch
        {
            "吉格" => 2,
            "凶格" => -2,
            _ => 0,
        });

        var sections = new List<KimonThemeSection>();
        foreach (var id in KimonThemeIds.All)
        {
            // Example: a base of 1.0, a global +2 and a Work anchor of 2 × 2.5 = 5 give 8.0, which
            // LevelOf5 maps to 大吉.
            var score = baseScore + globalKakkyokuScore + ThemeAnchorScore(id, chart, analysis, readingByPalace);
            var level = LevelOf5(score);
            var lead = BuildThemeLead(id, chart, readingByPalace);
            // A missing master text for this theme and level gives a fixed notice instead of null.
            var conclusion = _text.FindThemeReading(id, level)?.Text
                             ?? "この吉凶段階に対応する鑑定文がmasterに見つかりませんでした。";
            // The stored Score is rounded away from zero, so 2.5 becomes 3 and -2.5 becomes -3.
            // The level, however, is chosen from the unrounded value.
            sections.Add(new KimonThemeSection
            {
                ThemeId = id,
                ThemeLabel = KimonThemeIds.Label(id),
                Level = level,
                Score = (int)Math.Round(score, MidpointRounding.AwayFromZero),
                LeadText = lead,
                ConclusionText = conclusion,
            });
        }
        return sections;
    }

    /// <summary>
    /// Each theme weights the PalaceScore of the palace holding its key element. Unlisted themes,
    /// and Health when 天芮 is absent, add nothing.
    /// </summary>
    private double ThemeAnchorScore(string themeId, KimonChart chart, KimonAnalysis analysis,
        IReadOnlyDictionary<Palace, PalaceReading> readingByPalace)
    {
        switch (themeId)
        {
            // Counts both the value-star palace and the value-door palace at 1.5 each; when they
            // are the same palace, it is counted twice.
            case KimonThemeIds.General:
                return PalaceScore(chart, readingByPalace, chart.ZhiFu.Palace) * 1.5
                     + PalaceScore(chart, readingByPalace, chart.ZhiShi.Palace) * 1.5;
            case KimonThemeIds.Work:
                return PalaceScore(chart, readingByPalace, chart.ZhiShi.Palace) * 2.5;
            case KimonThemeIds.Money:
            {
                // When no palace holds 生門, the value-door palace stands in. BuildThemeLead uses
                // the same fallback, so the lead names the palace that was actually scored.
                var palace = FindPalaceOfDoor(chart, Door.Sei) ?? chart.ZhiShi.Palace;
                return PalaceScore(chart, readingByPalace, palace) * 2.5;
            }
            case KimonThemeIds.Love:
            {
                // Falls back to the value-star palace when 六合 is not on the chart.
                var palace = FindPalaceOfDeity(chart, Deity.Rikugo) ?? chart.ZhiFu.Palace;
                return PalaceScore(chart, readingByPalace, palace) * 2.5;
            }
            case KimonThemeIds.Health:
            {
                if (FindPalaceOfStar(chart, Star.Tenzei) is not { } sickPalace) return 0;
                return PalaceScore(chart, readingByPalace, sickPalace) * 3.0;
            }
            case KimonThemeIds.Relationship:
            {
                // Averages whichever of the two deity palaces exist: scores 2 and -1 give 0.5 ×
                // 2.5 = 1.25. With neither present the anchor is 0.
                var palaceLiu = FindPalaceOfDeity(chart, Deity.Rikugo);
                var palaceYin = FindPalaceOfDeity(chart, Deity.Taion);
                var scores = new List<double>();
                if (palaceLiu is { } p1) scores.Add(PalaceScore(chart, readingByPalace, p1));
                if (palaceYin is { } p2) scores.Add(PalaceScore(chart, readingByPalace, p2));
                return scores.Count == 0 ? 0 : scores.Average() * 2.5;
            }
            case KimonThemeIds.Travel:
            {
                // The 3-point and 2-point bonuses are independent, but the 2 is added once even if
                // both of its ids are present, so the bonus is at most 5.
                var travelBonus = 0.0;
                if (analysis.GlobalKakkyokuIds.Contains("sanki_tokushi")) travelBonus += 3;
                if (analysis.GlobalKakkyokuIds.Contains("seiryu_henshu") ||
                    analysis.GlobalKakkyokuIds.Contains("hicho_tekketsu")) travelBonus += 2;
                return PalaceScore(chart, readingByPalace, chart.ZhiShi.Palace) * 1.5 + travelBonus;
            }
            default:
                return 0;
        }
    }

    /// <summary>
    /// Each case locates the same element the anchor score uses and appends the short flag note for
    /// that palace. General and any other theme id fall through to the default overall sentence.
    /// </summary>
    private string BuildThemeLead(string themeId, KimonChart chart,
        IReadOnlyDictionary<Palace, PalaceReading> readingByPalace)
    {
        switch (themeId)
        {
            case KimonThemeIds.Money:
            {
                var palace = FindPalaceOfDoor(chart, Door.Sei) ?? chart.ZhiShi.Palace;
                return $"金運の要となる生門は{KimonTextKeys.KanjiName(palace)}（{KimonTextKeys.DirectionName(palace)}）に位置しています。{FlagNoteShort(readingByPalace[palace])}";
            }
            case KimonThemeIds.Health:
            {
                // Health and Love return a fixed sentence when their element is absent, rather
                // than falling back to another palace as the Love score does.
                if (FindPalaceOfStar(chart, Star.Tenzei) is not { } palace)
                    return "天芮星の位置を特定できませんでした。";
                return $"病占で重視される天芮星は{KimonTextKeys.KanjiName(palace)}（{KimonTextKeys.DirectionName(palace)}）にあります。{FlagNoteShort(readingByPalace[palace])}";
            }
            case KimonThemeIds.Love:
            {
                if (FindPalaceOfDeity(chart, Deity.Rikugo) is not { } palace)
                    return "六合の位置を特定できませんでした。";
                return $"縁を結ぶ六合は{KimonTextKeys.KanjiName(palace)}（{KimonTextKeys.DirectionName(palace)}）に位置しています。{FlagNoteShort(readingByPalace[palace])}";
            }
            case KimonThemeIds.Relationship:
            {
                var liu = FindPalaceOfDeity(chart, Deity.Rikugo);
                var yin = FindPalaceOfDeity(chart, Deity.Taion);
                var parts = new List<string>();
                if (liu is { } pl) parts.Add($"六合は{KimonTextKeys.KanjiName(pl)}（{KimonTextKeys.DirectionName(pl)}）");
                if (yin is { } py) parts.Add($"太陰は{KimonTextKeys.KanjiName(py)}（{KimonTextKeys.DirectionName(py)}）");
                return parts.Count == 0 ? "対人関係の用神の位置を特定できませんでした。" : string.Join("、", parts) + "に位置しています。";
            }
            case KimonThemeIds.Work:
            {
                var palace = chart.ZhiShi.Palace;
                return $"今の動きを示す値使（{DoorDisplayName(chart.ZhiShi.Mon)}）は{KimonTextKeys.KanjiName(palace)}（{KimonTextKeys.DirectionName(palace)}）に落ちています。{FlagNoteShort(readingByPalace[palace])}";
            }
            case KimonThemeIds.Travel:
            {
                var palace = chart.ZhiShi.Palace; // 値使の行き先が、移動の行き先の筋。
                return $"移動の起点となる値使は{KimonTextKeys.KanjiName(palace)}（{KimonTextKeys.DirectionName(palace)}）にあります。{FlagNoteShort(readingByPalace[palace])}";
            }
            default:
                return $"値符（{ZhiFuStarLabel(chart.ZhiFu.Hoshi)}）は{KimonTextKeys.KanjiName(chart.ZhiFu.Palace)}（{KimonTextKeys.DirectionName(chart.ZhiFu.Palace)}）、" +
                       $"値使（{DoorDisplayName(chart.ZhiShi.Mon)}）は{KimonTextKeys.KanjiName(chart.ZhiShi.Palace)}（{KimonTextKeys.DirectionName(chart.ZhiShi.Palace)}）に位置し、この盤全体の基調を示しています。";
        }
    }

    /// <summary>
    /// Covers the same four flags as FlagNote, but as full clauses joined with 、 and closed with 。.
    /// It is empty when none apply, so the lead ends right after the placement sentence.
    /// </summary>
    private static string FlagNoteShort(PalaceReading reading)
    {
        var parts = new List<string>();
        if (reading.IsMonpaku) parts.Add("門迫のためやや勢いが弱まっています");
        if (reading.IsGekikei) parts.Add("六儀撃刑がかかっています");
        if (reading.IsNyubo) parts.Add("三奇入墓の状態です");
        if (reading.IsKuBo) parts.Add("空亡宮にあたります");
        return parts.Count > 0 ? string.Join("、", parts) + "。" : string.Empty;
    }

    /// <summary>宮ごとの吉凶スコア素点。簡易版（説明優先のため）。</summary>
    private double PalaceScore(KimonChart chart, IReadOnlyDictionary<Palace, PalaceReading> readingByPalace, Palace palace)
    {
        // Stars, Doors and Deities must all contain the palace, so callers pass only door-bearing
        // palaces.
        var star = chart.Stars[palace];
        var door = chart.Doors[palace];
        var deity = chart.Deities[palace];

        // ClassificationScore returns int, so score is an int and the halving below truncates.
        // Example: star 大吉 3 + door 小凶 -1 + deity 吉神 1 = 3.
        var score = ClassificationScore(_text.FindKyusei(KimonTextKeys.ToTextId(star))?.Classification)
                  + ClassificationScore(_text.FindHachimon(KimonTextKeys.ToTextId(door))?.Classification)
                  + ClassificationScore(_text.FindHasshin(KimonTextKeys.ToTextId(deity))?.Classification);

        // Penalties are applied before the empty-palace halving. From 3, IsMonpaku gives 2, and
        // IsKuBo then gives 2 / 2 = 1. A score of 3 with only IsKuBo also becomes 1, because
        // integer division drops the half. Negative scores are never halved.
        var reading = readingByPalace[palace];
        if (reading.IsMonpaku) score -= 1;
        if (reading.IsGekikei) score -= 2;
        if (reading.IsNyubo) score -= 1;
        if (reading.IsKuBo && score > 0) score /= 2; // 空亡宮では吉の効き目がやや減じる

        return score;
    }

    /// <summary>
    /// Checks substrings in a fixed order and returns on the first hit, so any text containing 大吉
    /// scores 3 whatever else it contains. 吉神 and 凶神 are checked last, and null, empty or unmatched
    /// text scores 0.
    /// </summary>
    private static int ClassificationScore(string? classification)
    {
        if (string.IsNullOrEmpty(classification)) return 0;
        if (classification.Contains("大吉")) return 3;
        if (classification.Contains("小吉")) return 1;
        if (classification.Contains("三吉")) return 2;
        if (classification.Contains("一平")) return 0;
        if (classification.Contains("小凶")) return -1;
        if (classification.Contains("四凶")) return -2;
        if (classification.Contains("大凶")) return -3;
        if (classification.Contains("吉神")) return 1;
        if (classification.Contains("凶神")) return -1;
        return 0;
    }

    /// <summary>
    /// Casting to Palace? makes FirstOrDefault return null when nothing matches, instead of
    /// default(Palace), which could not be told apart from a real match. With several matches, the
    /// dictionary's enumeration order decides.
    /// </summary>
    private static Palace? FindPalaceOfDoor(KimonChart chart, Door door) =>
        chart.Doors.Where(kv => kv.Value == door).Select(kv => (Palace?)kv.Key).FirstOrDefault();

    private static Palace? FindPalaceOfStar(KimonChart chart, Star star) =>
        chart.Stars.Where(kv => kv.Value == star).Select(kv => (Palace?)kv.Key).FirstOrDefault();

    private static Palace? FindPalaceOfDeity(KimonChart chart, Deity deity) =>
        chart.Deities.Where(kv => kv.Value == deity).Select(kv => (Palace?)kv.Key).FirstOrDefault();

    /// <summary>
    /// Bands are inclusive at 8 and 3 but exclusive at -3 and -8: 3.0 is 吉, 2.9 is 平, -3.0 is 凶 and
    /// -8.0 is 大凶.
    /// </summary>
    private static string LevelOf5(double score) => score switch
    {
        >= 8 => "大吉",
        >= 3 => "吉",
        > -3 => "平",
        > -8 => "凶",
        _ => "大凶",
    };

    // ---- 吉方探し ----

    private IReadOnlyList<KimonHoiNavSection> BuildHoiNavSections(KimonChart chart)
    {
        // One section per purpose, in AllPurposes order, each from a separate scorer call that
        // also supplies the full direction list kept in the section.
        var sections = new List<KimonHoiNavSection>();
        foreach (var purpose in AllPurposes)
        {
            var board = _hoiScorer.Score(chart, purpose);
            // First throws if the scorer returns no directions. OrderByDescending is stable, so on
            // a tie the direction the scorer listed first is chosen.
            var best = board.Directions.OrderByDescending(d => d.Score).First();
            var level = LevelOf3(best.Score);
            var navText = _text.FindHoiNav(KimonTextKeys.ToTextId(purpose), level)?.Text
                          ?? "この方位・時間帯に対応する鑑定文がmasterに見つかりませんでした。";
            sections.Add(new KimonHoiNavSection
            {
                Purpose = purpose,
                PurposeLabel = KimonTextKeys.Label(purpose),
                BestPalace = best.Palace,
                BestPalaceName = KimonTextKeys.KanjiName(best.Palace),
                BestDirectionName = KimonTextKeys.DirectionName(best.Palace),
                BestScore = best.Score,
                Level = level,
                NavText = navText,
                AllDirections = board.Directions,
            });
        }
        return sections;
    }

    /// <summary>
    /// Thresholds are inclusive: 4 is 吉, -4 is 凶, and anything from -3 to 3 is 平.
    /// </summary>
    private static string LevelOf3(int score) => score switch
    {
        >= 4 => "吉",
        <= -4 => "凶",
        _ => "平",
    };

    // ---- 択日 ----

    private KimonTakujitsuSection? BuildTakujitsuSection(KimonReadingRequest request)
    {
        // Both range ends are required. If either is missing, the whole section is null and
        // neither scanner method is called.
        if (request.TakujitsuFrom is not { } from || request.TakujitsuTo is not { } to)
            return null;

        // Keeps at most the ten highest-scoring days; a shorter range yields fewer.
        var candidates = _takujitsuScanner.ScanDays(from, to, request.PrimaryPurpose, request.Profile)
            .OrderByDescending(c => c.Score)
            .Take(10)
            .ToList();

        // The hour scan always uses the date part of the reading moment, regardless of the
        // requested day range.
        var today = DateOnly.FromDateTime(request.MomentJst);
        var timeSlots = _takujitsuScanner.ScanHours(today, request.PrimaryPurpose, request.Profile);

        return new KimonTakujitsuSection
        {
            Purpose = request.PrimaryPurpose,
            PurposeLabel = KimonTextKeys.Label(request.PrimaryPurpose),
            CandidateDays = candidates,
            TodayTimeSlots = timeSlots,
        };
    }

    // ---- AI向け要約 ----

    public string BuildAiSummary(KimonChart chart, KimonAnalysis analysis)
    {
        // Produces line-oriented plain text with one line per chart fact and one per palace. It
        // builds its own palace lookup, so it works for any chart and analysis pair passed in.
        var sb = new System.Text.StringBuilder();
        // Any kind other than Toki is labelled 日盤, and any Yuan other than Upper or Middle is
        // labelled 下元.
        var kindLabel = chart.Kind == BanKind.Toki ? "時盤" : "日盤";
        var dunLabel = chart.Dun == Dun.Yang ? "陽遁" : "陰遁";
        var yuanLabel = chart.Yuan switch { Yuan.Upper => "上元", Yuan.Middle => "中元", _ => "下元" };

        sb.AppendLine($"【奇門遁甲盤面サマリー】盤種={kindLabel}／日時={chart.Moment:yyyy-MM-dd HH:mm}（JST）");
        sb.AppendLine($"四柱: 年柱={KanjiText.ToKanji(chart.Pillars.Year)}／月柱={KanjiText.ToKanji(chart.Pillars.Month)}／" +
                      $"日柱={KanjiText.ToKanji(chart.Pillars.Day)}／時柱={KanjiText.ToKanji(chart.Pillars.Hour)}");
        sb.AppendLine($"節気: {chart.SolarTerm.TermName}（交節={chart.SolarTerm.OnsetJst:yyyy-MM-dd HH:mm}、" +
                      $"次節気={chart.SolarTerm.NextTermName} {chart.SolarTerm.NextOnsetJst:yyyy-MM-dd HH:mm}）");
        sb.AppendLine($"局数: {dunLabel}{chart.JuNumber}局・{yuanLabel}");
        sb.AppendLine($"符頭={KanjiText.ToKanji(chart.FuTou)}／旬首の儀={KanjiText.ToKanji(chart.XunshuGi)}");
        sb.AppendLine($"値符={ZhiFuStarLabel(chart.ZhiFu.Hoshi)}・{KimonTextKeys.KanjiName(chart.ZhiFu.Palace)}（{KimonTextKeys.DirectionName(chart.ZhiFu.Palace)}）");
        sb.AppendLine($"値使={DoorDisplayName(chart.ZhiShi.Mon)}・{KimonTextKeys.KanjiName(chart.ZhiShi.Palace)}（{KimonTextKeys.DirectionName(chart.ZhiShi.Palace)}）");
        sb.AppendLine($"天禽の寄宮（天芮と同宮）={KimonTextKeys.KanjiName(chart.ChinYadorePalace)}（{KimonTextKeys.DirectionName(chart.ChinYadorePalace)}）");
        sb.AppendLine($"旬空（空亡）={string.Join("・", chart.KongWang.Select(KanjiText.ToKanji))}／駅馬={KanjiText.ToKanji(chart.MaStar)}");
        sb.AppendLine($"特記フラグ: 全局伏吟(六甲時)={(chart.IsFukugin ? "あり" : "なし")}／" +
                      $"五不遇時={(chart.IsGofuguji ? "あり" : "なし")}／" +
                      $"旬首儀の中宮寄せ={(chart.IsChuguKyogu ? "あり" : "なし")}");

        // Pattern ids not found in master appear under their raw id through the ResolveKakkyoku
        // placeholder.
        if (analysis.GlobalKakkyokuIds.Count > 0)
        {
            var names = ResolveKakkyoku(analysis.GlobalKakkyokuIds).Select(k => k.Name);
            sb.AppendLine($"成立している全局格: {string.Join("、", names)}");
        }
        else
        {
            sb.AppendLine("成立している全局格: なし");
        }

        sb.AppendLine("宮別の全要素（洛書番号順・9宮）:");
        var readingByPalace = analysis.Palaces.ToDictionary(p => p.Palace);
        // Unlike the palace sections, this walks every Palace enum value. DiPan must therefore
        // hold all of them, and the other maps and readings must hold every palace except 中宮.
        foreach (var palace in Enum.GetValues<Palace>().OrderBy(p => (int)p))
        {
            var earthStem = KanjiText.ToKanji(chart.DiPan[palace]);
            // 中宮 gets only its earth stem and skips the lookups below, which would otherwise need
            // star, door, deity and reading entries for it.
            if (palace == Palace.Chu5)
            {
                sb.AppendLine($"- {KimonTextKeys.KanjiName(palace)}（中央）: 地盤={earthStem}（中宮のため天盤・星・門・神は無し）");
                continue;
            }

            var heavenStem = string.Join("/", chart.TianPan[palace].Select(KanjiText.ToKanji));
            var star = chart.Stars[palace];
            var door = chart.Doors[palace];
            var deity = chart.Deities[palace];
            var reading = readingByPalace[palace];

            var flags = new List<string>();
            if (reading.IsMonpaku) flags.Add("門迫");
            if (reading.IsGekikei) flags.Add("六儀撃刑");
            if (reading.IsNyubo) flags.Add("三奇入墓");
            if (reading.IsKuBo) flags.Add("空亡");
            if (palace == chart.ChinYadorePalace) flags.Add("天禽同宮");
            var flagText = flags.Count > 0 ? string.Join("・", flags) : "無し";
            var kakkyokuText = reading.KakkyokuIds.Count > 0
                ? string.Join("・", ResolveKakkyoku(reading.KakkyokuIds).Select(k => k.Name))
                : "無し";

            // The stem response is written as its raw id, not as the master name used in the
            // palace sections.
            sb.AppendLine($"- {KimonTextKeys.KanjiName(palace)}（{KimonTextKeys.DirectionName(palace)}）: " +
                          $"天盤={heavenStem}／地盤={earthStem}／星={StarDisplayName(star)}／" +
                          $"門={DoorDisplayName(door)}／神={DeityDisplayName(deity)}／" +
                          $"十干剋応={reading.JikkanKokuoId}／成立格局={kakkyokuText}／特記={flagText}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Each display-name helper falls back to the enum member name when master has no entry, so a
    /// missing text shows that name rather than null.
    /// </summary>
    private string StarDisplayName(Star star) =>
        _text.FindKyusei(KimonTextKeys.ToTextId(star))?.Name ?? star.ToString();

    private string DoorDisplayName(Door door) =>
        _text.FindHachimon(KimonTextKeys.ToTextId(door))?.Name ?? door.ToString();

    private string DeityDisplayName(Deity deity) =>
        _text.FindHasshin(KimonTextKeys.ToTextId(deity))?.Name ?? deity.ToString();
}
