/*
 * Immutable records that package one complete reading into a single object for the rendering
 * layer. Every property is init-only and marked required, so an object initializer must set all of
 * them, except Takujitsu. Collections are exposed as IReadOnlyList, so consumers only read them.
 */
using System.Collections.Generic;

namespace KimonPro.Application.Readings;

using KimonPro.Core.Domain;
using KimonPro.Core.Services;

/// <summary>テーマ別セクション。
/// テーマの識別子・表示名・レベル・スコアと、導入文・結論文を保持する。</summary>
public sealed record KimonThemeSection
{
    public required string ThemeId { get; init; }
    public required string ThemeLabel { get; init; }
    public required string Level { get; init; }
    public required int Score { get; init; }
    public required string LeadText { get; init; }
    public required string ConclusionText { get; init; }
}

/// <summary>目的別の方位ナビセクション。
/// 最良の宮・方位・スコアと案内文、および全方位のスコア一覧を保持する。</summary>
public sealed record KimonHoiNavSection
{
    public required HoiPurpose Purpose { get; init; }
    public required string PurposeLabel { get; init; }
    public required Palace BestPalace { get; init; }
    public required string BestPalaceName { get; init; }
    public required string BestDirectionName { get; init; }
    public required int BestScore { get; init; }
    public required string Level { get; init; }
    public required string NavText { get; init; }
    /// <summary>
    /// The Best fields single out one palace for this purpose, while this list keeps the score for
    /// every direction.
    /// </summary>
    public required IReadOnlyList<HoiDirectionScore> AllDirections { get; init; }
}

/// <summary>目的別の候補日と「今日のおすすめ時間帯」をまとめた描画層向けビュー。</summary>
public sealed record KimonTakujitsuSection
{
    public required HoiPurpose Purpose { get; init; }
    public required string PurposeLabel { get; init; }
    public required IReadOnlyList<TakujitsuCandidate> CandidateDays { get; init; }
    /// <summary>
    /// Today's time slots are held apart from the candidate days, so a renderer can show either
    /// list alone.
    /// </summary>
    public required IReadOnlyList<HoiTimeSlot> TodayTimeSlots { get; init; }
}

/// <summary>解説ドキュメント全体。
/// <see cref="Takujitsu"/> は宮に紐づかない任意のセクションで、ヌルの場合がある。</summary>
public sealed record KimonReadingDocument
{
    public required KimonSubject Subject { get; init; }
    public required string ProfileDisplayName { get; init; }
    public required KimonChart Chart { get; init; }
    public required KimonAnalysis Analysis { get; init; }
    public required KimonOverviewSection Overview { get; init; }
    /// <summary>
    /// Record equality compares these list properties by reference, so two documents with equal
    /// contents but different list instances are not equal.
    /// </summary>
    public required IReadOnlyList<KimonPalaceSection> Palaces { get; init; }
    public required IReadOnlyList<KimonKakkyokuText> GlobalKakkyoku { get; init; }
    public required IReadOnlyList<KimonThemeSection> Themes { get; init; }
    public required IReadOnlyList<KimonHoiNavSection> HoiNav { get; init; }
    /// <summary>
    /// This is the only optional member, so renderers must handle null here before reading its
    /// lists.
    /// </summary>
    public KimonTakujitsuSection? Takujitsu { get; init; }
    public required string AiSummary { get; init; }
}
