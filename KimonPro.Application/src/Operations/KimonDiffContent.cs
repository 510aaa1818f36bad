using System;
using System.Collections.Generic;

namespace KimonPro.Application.Operations;

/// <summary>
/// 旧⇄新の原盤比較の結果。
/// </summary>
/// <param name="CustomerName">顧客名</param>
/// <param name="HasPriorReading">旧占が存在する（true）＝ドラフト派生・機械照合（false）</param>
/// <param name="BeforeMoment">占時 前回（旧占占時）</param>
/// <param name="AfterMoment">占時 今回（新占占時）</param>
/// <param name="BeforeSummary">盤面エリアの before 列（契約不在時は「編集中ドラフト」ラベル）</param>
/// <param name="AfterSummary">盤面エリアの after 列</param>
/// <param name="ProfileName">命宮家プロファイル名 UI キー</param>
/// <param name="BoardChanges">盤面記号（十宮・九宮支神比較の変化）</param>
/// <param name="UnchangedBoardItems">盤面記号の一致項目数</param>
/// <param name="PalaceChanges">九宮行比較</param>
/// <param name="UnchangedPalaceCount">九宮行の一致項目数</param>
/// <param name="KakkyokuChanges">甲支格・目的サマリー比較</param>
/// <param name="Purposes">目的サマリー（目的直系・六行格の現在値）</param>
public sealed record KimonDiffContent(
    string CustomerName,
    bool HasPriorReading,
    DateTime BeforeMoment,
    DateTime AfterMoment,
    string BeforeSummary,
    string AfterSummary,
    string ProfileName,
    IReadOnlyList<KimonDiffChange> BoardChanges,
    int UnchangedBoardItems,
    IReadOnlyList<KimonDiffPalaceRow> PalaceChanges,
    int UnchangedPalaceCount,
    IReadOnlyList<KimonDiffChange> KakkyokuChanges,
    IReadOnlyList<KimonDiffPurposeRow> Purposes);

/// <summary>九宮行比較の 1 行（王位＋宮位）の前後値。</summary>
public sealed record KimonDiffPalaceRow(
    string PalaceLabel,
    string Before,
    string After,
    IReadOnlyList<string> ChangedItems);

/// <summary>盤面記号・甲支格の変化比較語彙。</summary>
public sealed record KimonDiffChange(string Category, string Item, string Before, string After);

/// <summary>目的サマリー（目的直系・六行格の現在値）。</summary>
public sealed record KimonDiffPurposeRow(string PurposeLabel, string Before, string After, bool Changed);
