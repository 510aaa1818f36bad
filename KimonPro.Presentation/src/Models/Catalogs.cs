/*
 * Supplies read-only reference data for the catalog screens. Master rows mix the profile's Id,
 * DisplayName and three rule axes with fixed text for the settings that have only one supported
 * choice. The glossary is a fixed list of term and description pairs. PalaceGeography maps each of
 * the nine palaces to a kanji name, a compass direction and a cell on a 3×3 grid.
 */
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Rulesets;

namespace KimonPro.Presentation.Models;

/// <summary>
/// Read-only catalog views for Screens A (流派 master) and D (用語集) built from the profile and a fixed glossary.
/// </summary>
/// <remarks>
/// BuildMasterRows builds a new list on every call, taking the three axis values' text from
/// RuleSetAxisLabels.LabelOf with the axis key and the profile value. Glossary is initialised once,
/// so every read returns the same list.
/// </remarks>
public static class MasterCatalog
{
    /// <summary>Screen A: 流派 master rows — profile governing rules.</summary>
    public static IReadOnlyList<MasterRow> BuildMasterRows(KimonProfile profile) =>
    [
        new("流派", "プロファイルID", profile.Id, "採用中の流派プロファイル識別子（PDF・鑑定文にも明記）"),
        new("流派", "表示名", profile.DisplayName, string.Empty),
        new("起局法", "拆補/置閏", "拆補法（Takuho）", "v1は拆補法のみ（符頭ベースの三元判定）"),
        new("作盤方式", "転盤/飛盤", "転盤式（Tenban）", "v1は転盤式（排宮法・活盤）のみ"),
        new("八神構成", "八神セット", "白虎玄武版（ByakkoGenbu）", "直符・騰蛇・太陰・六合・白虎・玄武・九地・九天の8神"),
        new("日界", "DayBoundary", RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.DayBoundary, profile.DayBoundary), "USER_DEFINEDで編集可能"),
        new("値使起点", "ZhiShiOrigin", RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.ZhiShiOrigin, profile.ZhiShiOrigin), "USER_DEFINEDで編集可能"),
        new("八門追従", "DoorFollow", RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.DoorFollow, profile.DoorFollow), "USER_DEFINEDで編集可能"),
    ];

    /// <summary>Screen D: 用語集 master.</summary>
    public static IReadOnlyList<GlossaryEntry> Glossary { get; } =
    [
        new("局数", "陽遁/陰遁と1〜9の番号で表す盤の骨格区分。節気と三元（上元・中元・下元）から一意に決まり、地盤（九宮への十干の配置）の並びを決める。"),
        new("遁（陽遁・陰遁）", "冬至から夏至までを陽遁、夏至から冬至までを陰遁とする大枠の区分。陽遁は局数が進むほど布置が正順、陰遁は逆順に回る。"),
        new("三元（上元・中元・下元）", "一つの節気（約15日）を5日ずつ3つに分けた区分。同じ節気でも上元・中元・下元で局数が変わる。"),
        new("符頭", "六十干支を10日単位（旬）で束ねたときの先頭にあたる甲/己の日。旬首の儀（六儀）を求める基準になる。"),
        new("旬首の儀", "符頭の日から数えて、その旬（10日間）を代表する六儀（戊己庚辛壬癸のいずれか）。三奇六儀の地盤配置の起点になる。"),
        new("地盤", "九宮（8方位＋中央）に三奇六儀（乙丙丁・戊己庚辛壬癸）を配置した基礎の盤。局数が決まれば一意に定まる。"),
        new("天盤", "地盤の上に九星を運行させた結果、各宮に乗る十干（天盤干）を示す盤。値符の星を起点に他の星を巡らせて作る。"),
        new("九星", "天蓬・天芮・天冲・天輔・天禽・天心・天柱・天任・天英の9つの星。各宮を運行し、その宮の気の性質を表す。"),
        new("八門", "休門・生門・傷門・杜門・景門・死門・驚門・開門の8つの門。値使の門を起点に八宮を巡り、行動や物事の入口の吉凶を表す。"),
        new("八神", "直符・騰蛇・太陰・六合・白虎・玄武・九地・九天の8神。値符と共に運行し、状況の性質（守り・変化・援助など）を補足する。"),
        new("値符・値使", "その盤の中心となる星（値符）と門（値使）。値符は九星の中で最も重要な星、値使はその時刻・日を代表する門で、共に落ちた宮がその盤の要になる。"),
        new("十干剋応", "天盤干と地盤干の組合せ（100通り）から読む相性・吉凶。名前と意味は master（十干剋応表）から引用する。"),
        new("格局", "特定の干・門・星・神の組合せが成立したときに現れる、伝統的に名前が付いた吉凶のパターン（例: 青龍返首・飛宮砍伐など）。"),
        new("門迫", "門の五行が、その門が落ちた宮の五行に剋されている状態。門本来の勢いがやや弱まるとされる。"),
        new("六儀撃刑", "地盤の六儀（戊己庚辛壬癸）が特定の宮に落ちたときに成立する凶の組合せ。強い制約や衝突を示すとされる。"),
        new("三奇入墓", "三奇（乙丙丁）が、その五行の墓（力を蓄え収める地支）にあたる宮に入っている状態。力が内に籠りやすいとされる。"),
        new("空亡（旬空）", "符頭の旬（10日間）に含まれない2つの地支。その地支に対応する宮は「空亡宮」となり、物事が空転しやすいとされる。"),
        new("駅馬", "移動や変化を象徴する地支（三合局から導く）。駅馬が落ちる宮の方位は、移動・変化に関わりが強いとされる。"),
        new("伏吟", "六甲時（甲子・甲戌・甲申・甲午・甲辰・甲寅の時刻）にあたるとき、盤全体の動きが乏しくなる特殊な状態。現状維持向きとされる。"),
        new("五不遇時", "時干（天盤の時刻を表す干）が日干を剋す関係にあたる時刻。重要な決断には不向きとされる。"),
        new("用神", "占いたい事柄（仕事・金運・恋愛・健康など）を代表する門・星・神。テーマ別鑑定は、対応する用神の宮の状態を中心に読む。"),
        new("方位ナビ（看板機能）", "現在時刻の時盤から8方位の吉凶スコアを算出し、目的別（総合/求財/恋愛/交渉/健康/学業/旅行）に今の吉方位・吉時間帯を示す機能。"),
        new("択日", "特定の目的（引っ越し・開業・婚姻・契約など）に適した日を、日盤（その日を基準に作った盤）を走査して探す技法。"),
        new("立向盤", "方位を見る盤の種類のひとつ。年盤・月盤・日盤・時盤があり、引越し・移転では主に年盤と月盤を用いる。本ソフトは年盤・月盤に対応（日盤・時盤は時盤・日盤の画面をご利用ください）。"),
        new("立向年盤・月盤の局数", "年盤は1年1局、月盤は10ヶ月1局で、どちらも陰局のみ。上元の甲子年（年盤）・甲子年の丙寅月（月盤）を陰一局として逆行し、年盤は立春、月盤は節入りで切り替わる。"),
    ];
}

/// <summary>9宮の宮名＋方位（read-only catalog）。</summary>
public static class PalaceGeography
{
    /// <summary>
    /// Falls back to the enum's own text when the palace has no entry, so a value outside Kan1 to Ri9
    /// is still shown, for example as its number.
    /// </summary>
    public static string NameOf(Palace palace) =>
        KanjiName.GetValueOrDefault(palace, $"{palace}");

    /// <summary>
    /// Returns an empty string when the palace has no entry. Chu5 has its own entry ("中央"), so the
    /// centre still gets a direction text.
    /// </summary>
    public static string DirectionOf(Palace palace) =>
        DirectionName.GetValueOrDefault(palace, string.Empty);

    /// <summary>
    /// Each name ends with the palace number in kanji followed by 宮, for example Kan1 gives "坎一宮" and
    /// Ri9 gives "離九宮".
    /// </summary>
    public static readonly IReadOnlyDictionary<Palace, string> KanjiName = new Dictionary<Palace, string>
    {
        [Palace.Kan1] = "坎一宮",
        [Palace.Kon2] = "坤二宮",
        [Palace.Shin3] = "震三宮",
        [Palace.Son4] = "巽四宮",
        [Palace.Chu5] = "中五宮",
        [Palace.Ken6] = "乾六宮",
        [Palace.Da7] = "兌七宮",
        [Palace.Gon8] = "艮八宮",
        [Palace.Ri9] = "離九宮",
    };

    /// <summary>
    /// Opposite directions always pair palaces whose numbers add up to 10: Kan1 north and Ri9 south,
    /// Kon2 south-west and Gon8 north-east, Shin3 east and Da7 west, Son4 south-east and Ken6 north-west.
    /// </summary>
    public static readonly IReadOnlyDictionary<Palace, string> DirectionName = new Dictionary<Palace, string>
    {
        [Palace.Kan1] = "北",
        [Palace.Kon2] = "南西",
        [Palace.Shin3] = "東",
        [Palace.Son4] = "南東",
        [Palace.Chu5] = "中央",
        [Palace.Ken6] = "北西",
        [Palace.Da7] = "西",
        [Palace.Gon8] = "北東",
        [Palace.Ri9] = "南",
    };

    /// <summary>
    /// 九宮の後天配置（洛書）上の (row, col)。上段左から四/九/二、中段三/五/七、下段八/一/六。
    /// </summary>
    public static readonly IReadOnlyDictionary<Palace, (int Row, int Col)> GridPosition = new Dictionary<Palace, (int Row, int Col)>
    {
        // Row 0 is the top of the grid, so south (Ri9) sits at the top centre and north (Kan1) at the
        // bottom centre, with east (Shin3) in the left column. Every row, column and diagonal adds up
        // to 15, for example 4+9+2 and 4+5+6.
        [Palace.Son4] = (0, 0), [Palace.Ri9] = (0, 1), [Palace.Kon2] = (0, 2),
        [Palace.Shin3] = (1, 0), [Palace.Chu5] = (1, 1), [Palace.Da7] = (1, 2),
        [Palace.Gon8] = (2, 0), [Palace.Kan1] = (2, 1), [Palace.Ken6] = (2, 2),
    };
}
