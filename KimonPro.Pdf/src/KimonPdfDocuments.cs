/*
 * Defines what a PDF export needs: a request record and a fixed glossary of divination terms. The
 * request is built with an object initializer, and the compiler rejects any initializer that
 * leaves out a required member. Its content and branding members are optional and start from
 * defaults. The glossary is a static, read-only list of term and meaning pairs. It is built once
 * and is never changed after that.
 */
namespace KimonPro.Pdf;

using System;
using System.Collections.Generic;
using FortuneKit.Application.Operations;
using KimonPro.Application.Compatibility;
using KimonPro.Application.Readings;

/// <summary>
/// The required members are checked only at compile time, so an empty or whitespace string still
/// gets through. Any content checks are left to whatever consumes the request.
/// </summary>
public sealed record KimonPdfExportRequest
{
    public required KimonPdfReportKind Kind { get; init; }
    public required string SubjectKey { get; init; }
    public required string DisplayName { get; init; }
    public required string OutputDirectory { get; init; }
    /// <summary>
    /// Optional. Nothing here ties this member or Compatibility to Kind, so a request can carry
    /// either document, both or neither.
    /// </summary>
    public KimonReadingDocument? Reading { get; init; }
    public KimonCompatibilityDocument? Compatibility { get; init; }
    /// <summary>
    /// Defaults to a shared empty array, so a request that leaves this member out gets an empty
    /// list instead of null.
    /// </summary>
    public IReadOnlyList<string> ChartSvgs { get; init; } = Array.Empty<string>();
    /// <summary>発行元プロフィール。既定は KimonPdfBranding.DefaultProfile。</summary>
    public PractitionerProfile? Profile { get; init; } = KimonPdfBranding.DefaultProfile;
    /// <summary>無料切り取りサンプルとして作る出力か</summary>
    public bool IsTrial { get; init; }
    /// <summary>表紙の配色・意匠に適用する公開テーマ識別子。</summary>
    public string? DesignThemeId { get; init; }
}

/// <summary>
/// The glossary is shared by every caller and has no mutators.
/// </summary>
internal static class KimonPdfGlossary
{
    /// <summary>
    /// A positional record, so two entries with the same term and meaning count as equal.
    /// </summary>
    public sealed record Entry(string Term, string Meaning);
    /// <summary>
    /// Built once, the first time the class is used. The 17 entries keep the order they are written
    /// in.
    /// </summary>
    public static IReadOnlyList<Entry> Entries { get; } =
    [
        new Entry("局・元", "節気を基準に組む盤の型番号（1〜9局）と、その節気内での期間区分（上元・中元・下元）。同じ日時でも局・元が変わると九宮の配置全体が変わる、奇門遁甲の土台となる情報です。"),
        new Entry("陽遁・陰遁", "冬至から夏至までを陽遁、夏至から冬至までを陰遁として扱う、季節による作盤方式の切り替えです。三奇六儀を配置する向き（昇順・降順）が陽遁と陰遁で入れ替わります。"),
        new Entry("符頭・旬首の儀", "六十干支を10日ごとの「旬」で区切ったときの先頭日（甲または己にあたる日）を符頭、その旬に割り当てられた儀（戊・己・庚・辛・壬・癸のいずれか）を旬首の儀と呼びます。三元の判定や値符・値使の起点として使われます。"),
        new Entry("九宮（八卦の方位）", "洛書の並びに基づく9つの区画（坎一・坤二・震三・巽四・中五・乾六・兌七・艮八・離九）。中央（中五宮）を除く8宮に、それぞれ方位・星・門・神が配置されます。"),
        new Entry("三奇六儀", "天と地の気を表す10干（乙・丙・丁＝三奇、戊・己・庚・辛・壬・癸＝六儀）を、九宮へ配置したもの。地盤（動かない基準の並び）と天盤（時刻によって回転する並び）の2層があります。"),
        new Entry("九星", "天蓬・天芮・天冲・天輔・天禽・天心・天柱・天任・天英の9つの星。各宮に配置され、その宮が持つ気質や得意分野の傾向を表します。"),
        new Entry("八門", "休門・生門・傷門・杜門・景門・死門・驚門・開門の8つの門。人の動き・行動に関する吉凶の傾向を表し、8宮を巡回して配置されます。"),
        new Entry("八神", "直符・騰蛇・太陰・六合・白虎・玄武・九地・九天の8柱の神。目に見えない気の性質（守り・変化・縁・慎重さ等）を表します。"),
        new Entry("値符・値使", "その盤の中心的な星（値符）と門（値使）。値符が落ちる宮・値使が落ちる宮は、その日時における中心的な作用の在りかとして重視されます。"),
        new Entry("十干剋応", "天盤の干と地盤の干の組み合わせ（100通り）から読む、その宮の気の働き方の傾向です。"),
        new Entry("格局", "特定の干・門・星・神の組み合わせによって成立する、意味の強い型（青龍返首・飛鳥跌穴・三奇得使など）。成立している格局は、その宮や盤全体の読みに強く影響します。"),
        new Entry("門迫・六儀撃刑", "門迫は八門の五行が宮の五行に剋される状態、六儀撃刑は六儀が特定の宮に落ちることで勢いが乱れる状態を指し、いずれもその宮の作用がやや弱まる・乱れる傾向として読みます。"),
        new Entry("三奇入墓", "乙・丙・丁の三奇が特定の宮に入ることで、その気が一時的に収まる（表に出にくくなる）状態を指します。"),
        new Entry("空亡（旬空）", "その旬に属さない2つの地支（旬空）にあたる宮。作用が弱まりやすい、力が発揮されにくい宮として扱います。"),
        new Entry("駅馬", "三合局（申子辰・寅午戌・亥卯未・巳酉丑）から導かれる移動・変化を象徴する地支。旅行・転居・出張などのテーマで参照します。"),
        new Entry("伏吟・五不遇時", "伏吟は六甲時（甲の時刻）にあたり盤全体の変化が乏しい状態、五不遇時は時の干が日の干を剋してしまう組み合わせで、いずれも大きな決断を急がず現状維持を優先したい時間帯の目安です。"),
        new Entry("用神", "占うテーマ（金運・恋愛・仕事・健康など）ごとに、特に重視して読む門・星・神・宮のことです。テーマ別鑑定は、この用神の状態を軸に組み立てています。"),
    ];
}
