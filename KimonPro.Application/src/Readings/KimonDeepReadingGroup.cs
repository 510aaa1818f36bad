/*
 * The deep-reading chapter records: one group per heading, holding items that keep the library
 * entry's category and key so that callers can tell which passages were used.
 */
namespace KimonPro.Application.Readings;

/// <summary>深読みの1章（見出しと項目）。</summary>
public sealed record KimonDeepReadingGroup(string Heading, IReadOnlyList<KimonDeepReadingItem> Items);

/// <summary>深読みの1項目（題・本文と、出典ライブラリのカテゴリ・キー）。</summary>
public sealed record KimonDeepReadingItem(string Title, string Body, string Category, string Key);
