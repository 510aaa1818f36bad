/*
 * Turns reading and presenter data into standalone SVG markup strings by appending elements to a
 * StringBuilder. Build picks one direction-scoring section, preferring the Total purpose. It then
 * converts that section and the day-selection data into row records and passes them to the board,
 * bar-chart and calendar drawers, in that order. The fortune-cycle, compatibility and wheel
 * drawers are separate public entry points that take their own inputs. No state is shared except
 * the colour constants and the wheel colour table. Every number goes through F for
 * culture-independent formatting, and every piece of text goes through Esc so labels cannot break
 * the markup.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using KimonPro.Application.Compatibility;
using KimonPro.Application.Operations;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Presentation.Models;

namespace KimonPro.Presentation.ViewModels;

/// <summary>
/// 奇門遁甲 実画面のチャート・図解を SVG 文字列へ組み立てます。
/// 盤面本体は <see cref="ChartGridSvg"/> が 3×3 の盤を描き、
/// 方位・目的の採点は <see cref="HoiScoreSvg"/>／<see cref="TakujitsuCalendarSvg"/> が
/// <see cref="KimonHoiNavSection"/>／<see cref="KimonTakujitsuSection"/> のデータからそのまま投影します。
/// UI に依存しない純粋な文字列組み立てのみを担当します。
/// </summary>
public static class KimonChartSvgBuilder
{
    private const string Ink = "#1A1410";
    private const string Sub = "#555555";
    private const string Line = "#CCCCCC";
    private const string Shade = "#EFEFEF";
    private const string Accent = "#1F2A30";
    private const string White = "#FFFFFF";

    /// <summary>3枚のSVG（盤・方位ナビ・択日カレンダー）を返します。</summary>
    public static IReadOnlyList<string> Build(ChartPresenter presenter)
    {
        // Prefer the section whose purpose is Total, otherwise take the first one. When HoiNav is
        // empty the result is null, so the row list is empty and HoiScoreSvg draws its placeholder
        // instead of bars.
        var hoiSection = presenter.HoiNav.FirstOrDefault(h => h.Purpose == Core.Services.HoiPurpose.General)
            ?? presenter.HoiNav.FirstOrDefault();
        var hoiRows = hoiSection is null
            ? new List<HoiDirectionRow>()
            : ToHoiRows(hoiSection);
        // When no section exists the title falls back to the Total label text, so the header is
        // never blank.
        string hoiTitle = hoiSection?.PurposeLabel ?? "総合";

        // Takujitsu may be null. Both lists then stay empty, and an empty day list makes the
        // calendar drawer return its placeholder.
        var takujitsu = presenter.Takujitsu;
        var dayRows = takujitsu is null
            ? new List<TakujitsuDayRow>()
            : ToDayRows(takujitsu.CandidateDays);
        var slotRows = takujitsu is null
            ? new List<HoiTimeSlotRow>()
            : ToSlotRows(takujitsu.TodayTimeSlots);
        string takujitsuTitle = takujitsu?.PurposeLabel ?? "総合";

        // The three SVGs always come back in this order: board, direction bars, calendar.
        return
        [
            ChartGridSvg(presenter),
            HoiScoreSvg(hoiRows, hoiTitle),
            TakujitsuCalendarSvg(dayRows, slotRows, takujitsuTitle),
        ];
    }

    /// <summary>
    /// Rows are ordered by the palace enum's integer value, so the bar order does not depend on how
    /// the section lists its directions. A row is flagged as best when its palace equals
    /// section.BestPalace.
    /// </summary>
    private static List<HoiDirectionRow> ToHoiRows(KimonHoiNavSection section) =>
        section.AllDirections
            .OrderBy(d => (int)d.Palace)
            .Select(d => new HoiDirectionRow(
                d.Palace,
                PalaceGeography.NameOf(d.Palace),
                PalaceGeography.DirectionOf(d.Palace),
                d.Score,
                LevelOf3(d.Score),
                d.Palace == section.BestPalace))
            .ToList();

    /// <summary>
    /// The date is formatted with the invariant culture so the label reads the same on any machine.
    /// The candidate order is kept, and the calendar turns that order into ranks.
    /// </summary>
    private static List<TakujitsuDayRow> ToDayRows(IReadOnlyList<TakujitsuCandidate> candidates) =>
        candidates.Select(c => new TakujitsuDayRow(
            c.Date,
            c.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            WeekdayLabel(c.Date),
            c.Score)).ToList();

    /// <summary>
    /// The escaped colons keep ':' as a literal character instead of the culture's time separator,
    /// giving labels such as 09:00-11:00.
    /// </summary>
    private static List<HoiTimeSlotRow> ToSlotRows(IReadOnlyList<HoiTimeSlot> slots) =>
        slots.Select(s => new HoiTimeSlotRow(
            $"{s.Start:HH\\:mm}-{s.End:HH\\:mm}",
            PalaceGeography.NameOf(s.BestPalace),
            PalaceGeography.DirectionOf(s.BestPalace),
            s.Score)).ToList();

    /// <summary>
    /// The discard arm is reached only by Saturday, the one DayOfWeek value not listed above it.
    /// </summary>
    private static string WeekdayLabel(DateOnly date) => date.DayOfWeek switch
    {
        DayOfWeek.Sunday => "日",
        DayOfWeek.Monday => "月",
        DayOfWeek.Tuesday => "火",
        DayOfWeek.Wednesday => "水",
        DayOfWeek.Thursday => "木",
        DayOfWeek.Friday => "金",
        _ => "土",
    };

    /// <summary>
    /// This is a three-level split with fixed thresholds: 4 or more is good, -4 or less is bad, and
    /// -3 through 3 is neutral. For example, 4 gives 吉, 3 gives 平 and -4 gives 凶.
    /// </summary>
    private static string LevelOf3(int score) => score >= 4 ? "吉" : score <= -4 ? "凶" : "平";

    /// <summary>3×3 配置で中央の遁局・元の要約を描いた盤面SVG。</summary>
    public static string ChartGridSvg(ChartPresenter p)
    {
        // With origin 14 and three 190-pixel cells the grid spans x 14 to 584, leaving a 14-pixel
        // right margin in the 598 width. Vertically it runs from 46 to 616, inside the 630 height.
        const double w = 598;
        const double h = 630;
        const double origin = 14;
        const double headerHeight = 46;
        const double grid = 190;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(w)} {F(h)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(w)}' height='{F(h)}' fill='{White}'/>");
        string banLabel = ChartPresenter.BanKindLabel(p.Document.Chart.Kind);
        sb.Append($"<text x='{F(origin)}' y='22' font-size='15' font-weight='bold' fill='{Ink}'>奇門遁甲盤 {Esc(banLabel)}</text>");
        // Cells are keyed by their (GridRow, GridCol) pair. Two cells with the same coordinates
        // would make ToDictionary throw.
        var cellMap = p.PalaceCells.ToDictionary(c => (c.GridRow, c.GridCol));
        for (int row = 0; row < 3; row++)
        {
            for (int col = 0; col < 3; col++)
            {
                double x = origin + col * grid;
                double y = headerHeight + row * grid;
                // The middle position is always drawn from CenterCell. Any palace cell mapped to
                // (1,1) is never looked up.
                if (row == 1 && col == 1)
                {
                    DrawCenterCell(sb, x, y, grid, p.CenterCell);
                    continue;
                }
                // A grid position with no palace cell is left blank, with no frame drawn.
                if (!cellMap.TryGetValue((row, col), out var cell)) continue;
                DrawPalaceCell(sb, x, y, grid, cell);
            }
        }
        sb.Append("</svg>");
        return sb.ToString();
    }

    private static void DrawPalaceCell(StringBuilder sb, double x, double y, double cell, KimonPalaceCell c)
    {
        // A cell that is ZhiFu or ZhiShi gets a thicker accent border, and a KuBo cell gets the
        // shaded fill. Both can apply to the same cell.
        bool emphasis = c.IsZhiFu || c.IsZhiShi;
        double strokeWidth = emphasis ? 2.4 : 1.0;
        string stroke = emphasis ? Accent : Line;
        string fill = c.IsKuBo ? Shade : White;
        sb.Append($"<rect x='{F(x)}' y='{F(y)}' width='{F(cell)}' height='{F(cell)}' fill='{fill}' stroke='{stroke}' stroke-width='{F(strokeWidth)}'/>");
        sb.Append($"<text x='{F(x + 8)}' y='{F(y + 16)}' font-size='10' fill='{Sub}'>{Esc(c.PalaceName)}-{Esc(c.DirectionName)}</text>");
        sb.Append($"<text x='{F(x + cell - 8)}' y='{F(y + 16)}' text-anchor='end' font-size='11' fill='{Sub}'>{Esc(c.DeityName)}</text>");
        // A '/' in the heaven-stem text is shown as '-', matching the separator used between star
        // and stem.
        string heavenKanji = c.HeavenStemKanji.Replace('/', '-');
        sb.Append($"<text x='{F(x + cell / 2)}' y='{F(y + cell / 2 - 4)}' text-anchor='middle' font-size='17' font-weight='bold' fill='{Ink}'>{Esc(c.StarName)}-{Esc(heavenKanji)}</text>");
        sb.Append($"<text x='{F(x + cell / 2)}' y='{F(y + cell / 2 + 24)}' text-anchor='middle' font-size='14' fill='{Ink}'>{Esc(c.DoorName)}-{Esc(c.EarthStemKanji)}</text>");

        // 吉凶バッジ: 符/使/禽/空/馬を1行に並べる。
        var badges = new List<string>();
        if (c.IsZhiFu) badges.Add("符");
        if (c.IsZhiShi) badges.Add("使");
        if (c.IsChinYadore) badges.Add("禽");
        if (c.IsKuBo) badges.Add("空");
        if (c.IsMaStarPalace) badges.Add("馬");
        // The badge row is drawn only when at least one flag is set. Its baseline at cell-28 keeps
        // it above the pattern-name lines, which end at cell-10.
        if (badges.Count > 0)
        {
            sb.Append($"<text x='{F(x + 8)}' y='{F(y + cell - 28)}' font-size='12' font-weight='bold' fill='{Accent}'>{Esc(string.Join(" ", badges))}</text>");
        }

        if (c.KakkyokuSummary.Length > 0)
        {
            // 格局名を「-」区切りで13字以内の行へ折り返し、2行を超える分は「ほか」で示す。
            const int maxLines = 2;
            // Empty segments are dropped. For example, segments of lengths 7, 6 and 3 give one
            // line of 7 characters and one of 10, because 7+1+6 exceeds 13 but 6+1+3 does not. A
            // single segment longer than 13 is kept whole on its own line.
            var segments = c.KakkyokuSummary.Split('-', StringSplitOptions.RemoveEmptyEntries);
            var lines = new List<string>();
            string current = "";
            foreach (var segment in segments)
            {
                var trial = current.Length == 0 ? segment : current + "-" + segment;
                if (trial.Length <= 13)
                {
                    current = trial;
                }
                else
                {
                    if (current.Length > 0) lines.Add(current);
                    current = segment;
                    // Once two lines are full the loop stops. current then holds a segment that is
                    // never shown, because of the check below.
                    if (lines.Count == maxLines) break;
                }
            }
            if (lines.Count < maxLines && current.Length > 0) lines.Add(current);
            var shown = lines.Take(maxLines).ToList();
            // Shown segments are counted by re-splitting the kept lines. If fewer than all
            // segments appear, the last line gets the " ほか" suffix.
            int shownSegments = shown.Sum(line => line.Split('-', StringSplitOptions.RemoveEmptyEntries).Length);
            if (segments.Length > shownSegments && shown.Count > 0)
            {
                shown[^1] += " ほか";
            }
            const double lineHeight = 11.0;
            // The lines are anchored from the bottom: the last baseline sits at cell-10 and
            // earlier lines are 11 pixels higher. For example, two lines are placed at y+cell-21
            // and y+cell-10.
            double lineY = y + cell - 10 - (shown.Count - 1) * lineHeight;
            foreach (var line in shown)
            {
                sb.Append($"<text x='{F(x + 8)}' y='{F(lineY)}' font-size='9' fill='{Sub}'>{Esc(line)}</text>");
                lineY += lineHeight;
            }
        }
    }

    private static void DrawCenterCell(StringBuilder sb, double x, double y, double cell, KimonCenterCell c)
    {
        sb.Append($"<rect x='{F(x)}' y='{F(y)}' width='{F(cell)}' height='{F(cell)}' fill='{Shade}' stroke='{Accent}' stroke-width='1.4'/>");
        sb.Append($"<text x='{F(x + 8)}' y='{F(y + 16)}' font-size='10' fill='{Sub}'>中五宮</text>");
        string titleLine = $"{c.DunLabel}{c.JuNumber}局-{c.YuanLabel}";
        sb.Append($"<text x='{F(x + cell / 2)}' y='{F(y + cell / 2 - 22)}' text-anchor='middle' font-size='15' font-weight='bold' fill='{Ink}'>{Esc(titleLine)}</text>");
        sb.Append($"<text x='{F(x + cell / 2)}' y='{F(y + cell / 2 + 2)}' text-anchor='middle' font-size='12' fill='{Ink}'>符頭{Esc(c.FuTouKanji)}日 旬首{Esc(c.XunshuGiKanji)}</text>");
        double lineY = y + cell / 2 + 24;
        // At most three flags are listed in the center cell, each shortened first and then placed
        // 12 pixels apart.
        foreach (var flag in c.FlagTexts.Take(3))
        {
            sb.Append($"<text x='{F(x + cell / 2)}' y='{F(lineY)}' text-anchor='middle' font-size='8.5' fill='{Sub}'>{Esc(ShortFlagLabel(flag))}</text>");
            lineY += 12;
        }
    }

    /// <summary>
    /// Keywords are tested in this order and the first match wins. A flag mentioning both 寄宮 and 伏吟
    /// therefore shows the 寄宮 label. Unmatched flags are cut to 12 characters plus an ellipsis.
    /// </summary>
    private static string ShortFlagLabel(string flag)
    {
        if (flag.Contains("寄宮") || flag.Contains("坤二宮")) return "旬首の儀は坤二宮へ寄宮";
        if (flag.Contains("伏吟")) return "全局伏吟";
        if (flag.Contains("五不遇")) return "五不遇時";
        if (flag.Contains("反吟")) return "反吟";
        return Trunc(flag, 12);
    }

    /// <summary>方位ナビゲーション（8方位×採点）の横棒グラフSVG。</summary>
    public static string HoiScoreSvg(IReadOnlyList<HoiDirectionRow> rows, string title)
    {
        // An empty list returns the placeholder. This also keeps rows.Max below from running on an
        // empty sequence, which would throw.
        if (rows.Count == 0) return EmptyHoiScoreSvg();
        const double width = 520;
        const double barRegion = 180;
        // The zero line at x 300 with a 180-pixel bar region lets bars reach from 120 to 480,
        // clear of the labels that start at x 16.
        const double center = 300;
        const double rowHeight = 34;
        const double top = 44;
        double height = top + rows.Count * rowHeight + 16;
        // 最大絶対値を最大棒長に正規化する。
        int maxAbs = Math.Max(1, rows.Max(d => Math.Abs(d.Score)));
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(width)} {F(height)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(width)}' height='{F(height)}' fill='{White}'/>");
        sb.Append($"<text x='16' y='22' font-size='14' font-weight='bold' fill='{Ink}'>方位ナビ {Esc(title)}</text>");
        // 0線
        sb.Append($"<line x1='{F(center)}' y1='{F(top - 8)}' x2='{F(center)}' y2='{F(height - 8)}' stroke='{Line}' stroke-width='1'/>");
        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            double y = top + i * rowHeight;
            string labelColor = row.IsBest ? Accent : Ink;
            sb.Append($"<text x='16' y='{F(y + 16)}' font-size='11' fill='{labelColor}' font-weight='{(row.IsBest ? "bold" : "normal")}'>{Esc(row.PalaceName)}-{Esc(row.DirectionName)}</text>");
            // For example, with scores 6 and -3, maxAbs is 6. Score 6 gives a 180-pixel bar from
            // 300 rightward, and -3 gives 90 pixels drawn leftward from 210 to 300.
            double barLength = barRegion * Math.Clamp(Math.Abs(row.Score), 0, maxAbs) / maxAbs;
            string barFill = row.Score >= 0 ? Accent : "#999999";
            double x = row.Score >= 0 ? center : center - barLength;
            sb.Append($"<rect x='{F(x)}' y='{F(y + 2)}' width='{F(barLength)}' height='14' fill='{barFill}'/>");
            string scoreLabel = row.Score.ToString(CultureInfo.InvariantCulture);
            // The score text sits 8 pixels past the end of the bar and is anchored away from the
            // zero line, so it never overlaps the bar.
            double scoreX = row.Score >= 0 ? center + barLength + 8 : center - barLength - 8;
            string anchor = row.Score >= 0 ? "start" : "end";
            sb.Append($"<text x='{F(scoreX)}' y='{F(y + 14)}' text-anchor='{anchor}' font-size='11' fill='{Sub}'>{scoreLabel}</text>");
            if (row.IsBest)
            {
                // The best-direction mark sits under the direction label, clear of the bar and the
                // score whatever their length.
                sb.Append($"<text x='16' y='{F(y + 29)}' font-size='10' fill='{Accent}'>最良方位</text>");
            }
        }
        sb.Append("</svg>");
        return sb.ToString();
    }

    private static string EmptyHoiScoreSvg()
    {
        var sb = new StringBuilder();
        sb.Append("<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 520 80' font-family='sans-serif'>");
        sb.Append("<rect x='0' y='0' width='520' height='80' fill='#FFFFFF'/>");
        sb.Append("<text x='16' y='40' font-size='12' fill='#555555'>方位ナビの算出結果がありません。</text>");
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>択日カレンダー（上位10日＋本日の吉時間帯）の一覧表SVG。</summary>
    public static string TakujitsuCalendarSvg(
        IReadOnlyList<TakujitsuDayRow> allDays,
        IReadOnlyList<HoiTimeSlotRow> allSlots,
        string title)
    {
        // An empty day list returns the placeholder even when time slots exist.
        if (allDays.Count == 0) return EmptyTakujitsuSvg();
        // Only the first 10 days and the first 6 slots are drawn, in the order given. A day's rank
        // is its position in the list plus one.
        var days = allDays.Take(10).ToList();
        var slots = allSlots.Take(6).ToList();
        const double width = 560;
        const double barRegion = 240;
        const double rowHeight = 26;
        const double top = 46;
        const double slotHeader = 26;
        // The height is the sum of the block heights. For example, 10 days and 6 slots give
        // 46+260+16 = 322, then +26 for the slot header, +108 for the slots and +12, for a total
        // of 468.
        double dayBlockHeight = top + days.Count * rowHeight + 16;
        double slotBlockHeight = slots.Count > 0 ? slotHeader : 0;
        double height = dayBlockHeight + slotBlockHeight + slots.Count * 18 + 12;
        // maxAbs is taken only over the shown days. Negative scores draw a zero-length bar but
        // still print their number; for example, with maxAbs 8 a score of 4 fills 120 of the 240
        // pixels.
        int maxAbs = Math.Max(1, days.Max(d => Math.Abs(d.Score)));
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(width)} {F(height)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(width)}' height='{F(height)}' fill='{White}'/>");
        sb.Append($"<text x='16' y='22' font-size='14' font-weight='bold' fill='{Ink}'>択日カレンダー {Esc(title)}</text>");
        for (int i = 0; i < days.Count; i++)
        {
            var day = days[i];
            double y = top + i * rowHeight;
            int rank = i + 1;
            sb.Append($"<text x='16' y='{F(y + 14)}' font-size='11' fill='{Ink}'>候補{rank}位 {Esc(day.DateLabel)}({Esc(day.WeekdayLabel)})</text>");
            double barLength = barRegion * Math.Clamp(Math.Max(day.Score, 0), 0, maxAbs) / maxAbs;
            // A full-width shaded track is drawn first, and the filled bar is painted over it from
            // the same left edge.
            sb.Append($"<rect x='{F(190)}' y='{F(y + 2)}' width='{F(barRegion)}' height='14' fill='{Shade}' stroke='{Line}' stroke-width='0.6'/>");
            sb.Append($"<rect x='{F(190)}' y='{F(y + 2)}' width='{F(barLength)}' height='14' fill='{Accent}'/>");
            sb.Append($"<text x='{F(438)}' y='{F(y + 14)}' font-size='11' fill='{Sub}'>{day.Score.ToString(CultureInfo.InvariantCulture)}</text>");
        }
        if (slots.Count > 0)
        {
            // The slot section starts directly below the day block, at the height computed for it.
            double sy = dayBlockHeight;
            sb.Append($"<text x='16' y='{F(sy + 14)}' font-size='12' font-weight='bold' fill='{Ink}'>本日の吉時間帯（2時間刻み）</text>");
            for (int i = 0; i < slots.Count; i++)
            {
                var slot = slots[i];
                double y = sy + slotHeader + i * 18;
                sb.Append($"<text x='24' y='{F(y + 12)}' font-size='10.5' fill='{Ink}'>時間帯 {Esc(slot.TimeRangeLabel)} {Esc(slot.PalaceName)}-{Esc(slot.DirectionName)}</text>");
                sb.Append($"<text x='{F(544)}' y='{F(y + 12)}' text-anchor='end' font-size='10.5' fill='{Sub}'>{slot.Score.ToString(CultureInfo.InvariantCulture)}</text>");
            }
        }
        sb.Append("</svg>");
        return sb.ToString();
    }

    private static string EmptyTakujitsuSvg()
    {
        var sb = new StringBuilder();
        sb.Append("<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 560 80' font-family='sans-serif'>");
        sb.Append("<rect x='0' y='0' width='560' height='80' fill='#FFFFFF'/>");
        sb.Append("<text x='16' y='40' font-size='12' fill='#555555'>択日の走査範囲が指定されていません。</text>");
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>運勢の推移を折れ線で描いたSVG。現在の周期は色と大きさで強調する。</summary>
    public static string FortuneCycleSvg(IReadOnlyList<FortuneCycleRow> rows, string title)
    {
        const double width = 640;
        const double height = 234;
        const double left = 44;
        const double right = 624;
        const double baseline = 150;
        const double plotHeight = 120;
        const double plotWidth = 566;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(width)} {F(height)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(width)}' height='{F(height)}' fill='{White}'/>");
        sb.Append($"<text x='{F(left)}' y='18' font-size='13' fill='{Ink}'>{Esc(title)}</text>");
        sb.Append($"<line x1='{F(left)}' y1='{F(baseline)}' x2='{F(right)}' y2='{F(baseline)}' stroke='{Line}' stroke-width='1'/>");
        if (rows.Count == 0)
        {
            sb.Append($"<text x='{F(left)}' y='{F(130)}' font-size='11' fill='{Sub}'>データがありません。</text>");
            sb.Append("</svg>");
            return sb.ToString();
        }
        // maxAbs is never below 8, so small scores do not stretch across the full plot height. Y
        // maps -maxAbs to 150 and +maxAbs to 30. For example, with maxAbs 8, a score of 0 lands at
        // 90, so the line drawn at 150 marks the lowest level rather than zero.
        int maxAbs = Math.Max(8, rows.Max(r => Math.Abs(r.Score)));
        double Y(int score) => baseline - plotHeight * (Math.Clamp(score, -maxAbs, maxAbs) + maxAbs) / (2.0 * maxAbs);
        // A single row gives a divisor of 1 and sits at x = left. Five rows are spaced 141.5
        // pixels apart across the 566-pixel width.
        double step = plotWidth / Math.Max(1, rows.Count - 1);
        var path = new StringBuilder();
        for (int i = 0; i < rows.Count; i++)
        {
            double x = left + i * step;
            double y = Y(rows[i].Score);
            // The first point starts the path with M and each later point adds an L segment,
            // giving one continuous polyline.
            path.Append(i == 0 ? "M" + F(x) + "," + F(y) : " L" + F(x) + "," + F(y));
        }
        sb.Append($"<path d='{path}' fill='none' stroke='{Accent}' stroke-width='2'/>");
        // The dots are drawn after the path, so they sit on top of the line.
        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            double x = left + i * step;
            double y = Y(row.Score);
            string dotFill = row.IsCurrent ? "#8A2433" : Accent;
            sb.Append($"<circle cx='{F(x)}' cy='{F(y)}' r='{(row.IsCurrent ? 5 : 3)}' fill='{dotFill}'/>");
            sb.Append($"<text x='{F(x)}' y='{F(166)}' text-anchor='middle' font-size='9' fill='{Ink}'>{Esc(TickOf(row.Label))}</text>");
            sb.Append($"<text x='{F(x)}' y='{F(178)}' text-anchor='middle' font-size='8' fill='{Sub}'>{Esc(row.GanZhiKanji)}</text>");
        }
        sb.Append("</svg>");
        return sb.ToString();
    }

    // ラベル先頭の数字部分だけを目盛りに使う。数字が無ければラベル全体。
    private static string TickOf(string label)
    {
        // Only leading digits are counted. For example, "12歳" gives "12", while a label with no
        // leading digit is returned unchanged.
        int digits = 0;
        while (digits < label.Length && char.IsDigit(label[digits])) digits++;
        return digits > 0 ? label.Substring(0, digits) : label;
    }

    /// <summary>2人の相性（日柱・六合・関係性注釈）を描いたSVG。</summary>
    public static string CompatibilitySvg(string nameA, string nameB, KimonCompatibilityDocument doc)
    {
        const double width = 480;
        const double lineHeight = 22;
        var notes = doc.RelationshipNotes;
        // Each note is given its wrapped lines, at least two of 22 pixels, plus 54 pixels for the
        // header and 24 below the notes.
        double height = 54 + notes.Sum(n => Math.Max(2, WrapJapanese(n, 34).Count())) * lineHeight + 24;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(width)} {F(height)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(width)}' height='{F(height)}' fill='{White}'/>");
        // Each name is cut to 8 characters plus an ellipsis so the header stays on one line.
        sb.Append($"<text x='16' y='24' font-size='14' font-weight='bold' fill='{Ink}'>相性\u3000{Esc(Trunc(nameA, 8))}-{Esc(Trunc(nameB, 8))}</text>");
        sb.Append($"<text x='16' y='42' font-size='11' fill='{Sub}'>日柱 {Esc(Core.Services.KanjiText.ToKanji(doc.PersonADayPillar))}-{Esc(Core.Services.KanjiText.ToKanji(doc.PersonBDayPillar))} 六合{(doc.IsBranchLiuHe ? "あり" : "なし")}</text>");
        double lineY = 64;
        foreach (string note in notes)
        {
            foreach (string piece in WrapJapanese(note, 34))
            {
                sb.Append($"<text x='16' y='{F(lineY)}' font-size='10.5' fill='{Ink}'>{Esc(piece)}</text>");
                lineY += lineHeight;
            }
        }
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// The text is cut into fixed 34-character chunks by string length, with no word or punctuation
    /// handling. An empty string yields no pieces.
    /// </summary>
    private static IEnumerable<string> WrapJapanese(string text, int maxChars)
    {
        for (int i = 0; i < text.Length; i += maxChars)
            yield return text.Substring(i, Math.Min(maxChars, text.Length - i));
    }

    /// <summary>方位ホイール（8方位×目的7点をレーダー折れ線で重ねる可視化）。</summary>
    public static string DirectionWheelSvg(KimonWheelModel model)
    {
        const double width = 560;
        const double height = 604;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(width)} {F(height)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(width)}' height='{F(height)}' fill='{White}'/>");
        sb.Append("<text x='16' y='24' font-size='15' font-weight='bold' fill='#1A1410'>方位ホイール（8方位×目的7）</text>");
        if (model.IsEmpty)
        {
            sb.Append("<text x='16' y='56' font-size='11' fill='#555555'>鑑定を実行すると方位ホイールが表示されます。</text></svg>");
            return sb.ToString();
        }

        // The wheel is centred at (280, 276) with radius 170. maxAbs covers every score of every
        // spoke and purpose and is at least 1.
        const double center = 280;
        const double middle = 276;
        const double radius = 170;
        int maxAbs = Math.Max(1, model.Spokes.Max(s => s.Scores.Max(Math.Abs)));
        // 同心円: 外周・中間・0・内側
        sb.Append($"<circle cx='{F(center)}' cy='{F(middle)}' r='{F(radius)}' fill='none' stroke='{Line}' stroke-width='1'/>");
        sb.Append($"<circle cx='{F(center)}' cy='{F(middle)}' r='{F(radius * 0.75)}' fill='none' stroke='{Shade}' stroke-width='1'/>");
        sb.Append($"<circle cx='{F(center)}' cy='{F(middle)}' r='{F(radius * 0.5)}' fill='none' stroke='#999999' stroke-width='1'/>");
        sb.Append($"<circle cx='{F(center)}' cy='{F(middle)}' r='{F(radius * 0.25)}' fill='none' stroke='{Shade}' stroke-width='1'/>");
        int n = model.Spokes.Count;
        for (int i = 0; i < n; i++)
        {
            var (cx, cy) = Polar(center, middle, radius, i, n);
            sb.Append($"<line x1='{F(center)}' y1='{F(middle)}' x2='{F(cx)}' y2='{F(cy)}' stroke='{Line}' stroke-width='1'/>");
        }
        // 後ろの目的から描き、総合を最後に重ねる。
        for (int p = model.Purposes.Count - 1; p >= 0; p--)
        {
            // Each purpose's polygon takes its colour from its index modulo the seven-colour
            // table. Every spoke's Scores needs an entry for each purpose index.
            string color = WheelColors[p % WheelColors.Length];
            var points = new List<string>();
            for (int i = 0; i < n; i++)
            {
                var spoke = model.Spokes[i];
                double r = ScoreRadius(spoke.Scores[p], maxAbs, radius);
                var (cx, cy) = Polar(center, middle, r, i, n);
                points.Add($"{F(cx)},{F(cy)}");
            }
            // The purpose at index 0 gets the thicker outline, to match its heavier legend line.
            double strokeWidth = p == 0 ? 2.6 : 1.5;
            sb.Append($"<polygon points='{string.Join(" ", points)}' fill='none' stroke='{color}' stroke-width='{F(strokeWidth)}'/>");
        }
        // 最良方位: 総合（Purposes[0]）で最高点の方位に印を付ける。
        int best = 0;
        // The search starts from spoke 0. Because only a strictly higher score replaces it, the
        // earliest spoke wins a tie.
        int bestScore = model.Spokes[0].Scores[0];
        for (int i = 1; i < n; i++)
        {
            if (model.Spokes[i].Scores[0] > bestScore)
            {
                bestScore = model.Spokes[i].Scores[0];
                best = i;
            }
        }
        // The marker sits on the best spoke at the radius of its index-0 score, so it lies on the
        // thickest polygon.
        var (bx, by) = Polar(center, middle, ScoreRadius(model.Spokes[best].Scores[0], maxAbs, radius), best, n);
        sb.Append($"<circle cx='{F(bx)}' cy='{F(by)}' r='5.5' fill='{WheelColors[0]}' stroke='{White}' stroke-width='1.5'/>");
        // 数値ラベル（外周・0）
        foreach (var (r, label) in new (double, string)[] { (radius, maxAbs.ToString(CultureInfo.InvariantCulture)), (radius * 0.5, "0") })
        {
            double lx = center + r * Math.Sin(Math.PI / 8) + 3;
            double ly = middle - r * Math.Cos(Math.PI / 8) + 3;
            sb.Append($"<text x='{F(lx)}' y='{F(ly)}' font-size='9' fill='{Sub}'>{label}</text>");
        }
        // 8方位ラベル
        for (int i = 0; i < n; i++)
        {
            var spoke = model.Spokes[i];
            // Direction names sit 26 pixels outside the outer ring, with the palace name 13 pixels
            // below each one.
            var (cx, cy) = Polar(center, middle, radius + 26, i, n);
            string color = i == best ? Accent : Ink;
            sb.Append($"<text x='{F(cx)}' y='{F(cy)}' text-anchor='middle' font-size='14' font-weight='bold' fill='{color}'>{Esc(spoke.DirectionName)}</text>");
            sb.Append($"<text x='{F(cx)}' y='{F(cy + 13)}' text-anchor='middle' font-size='9.5' fill='{Sub}'>{Esc(spoke.PalaceName)}</text>");
        }
        // 目的凡例（横4列で折り返す）
        double legendTop = 508;
        for (int i = 0; i < model.Purposes.Count; i++)
        {
            int column = i % 4;
            int row = i / 4;
            double ly = legendTop + row * 22;
            double lx = 36 + column * 128;
            string color = WheelColors[i % WheelColors.Length];
            sb.Append($"<line x1='{F(lx)}' y1='{F(ly)}' x2='{F(lx + 22)}' y2='{F(ly)}' stroke='{color}' stroke-width='{(i == 0 ? "3" : "2")}'/>");
            sb.Append($"<text x='{F(lx + 28)}' y='{F(ly + 4)}' font-size='11' fill='{Ink}'>{Esc(Models.HoiPurposeCatalog.Label(model.Purposes[i]))}</text>");
        }
        sb.Append($"<text x='16' y='{F(584)}' font-size='10' fill='{Sub}'>※ 既存の方位採点を重ねて図にした本ソフト独自の可視化です。新しい判定ではありません。</text>");
        sb.Append($"<text x='16' y='{F(598)}' font-size='10' fill='{Sub}'>※ 外周が{maxAbs.ToString(CultureInfo.InvariantCulture)}点、中間の円が0点、中心が{(-maxAbs).ToString(CultureInfo.InvariantCulture)}点。塗り丸は総合で最も高い方位です。</text>");
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// This maps -maxAbs..maxAbs linearly onto 0..radius. For example, with maxAbs 10 and radius
    /// 170, a score of 10 gives 170, 5 gives 127.5, 0 gives 85 and -10 gives 0.
    /// </summary>
    private static double ScoreRadius(int score, int maxAbs, double radius)
        => radius * (0.5 + 0.5 * Math.Clamp(score, -maxAbs, maxAbs) / maxAbs);

    // 各スポーク角 = -90° + index×(360/count)。index 0 を上端に時計回りで並べる。
    private static (double X, double Y) Polar(double cx, double cy, double r, int index, int count)
    {
        // For example, with count 8, index 2 gives angle 0, directly right of the center. Because
        // SVG y grows downward, a rising angle moves clockwise.
        double angle = -Math.PI / 2 + index * 2 * Math.PI / count;
        return (cx + r * Math.Cos(angle), cy + r * Math.Sin(angle));
    }

    /// <summary>
    /// Colours are chosen by purpose index modulo the table length, and index 0 also colours the
    /// best-direction marker.
    /// </summary>
    private static readonly string[] WheelColors =
        ["#1F2A30", "#B08534", "#C2527A", "#2F77C7", "#1F9D57", "#7A5BB5", "#D8943B"];

    /// <summary>
    /// Values get at most two decimals and trailing zeros are dropped, with '.' as the decimal
    /// point in every culture. For example, 190 gives "190" and 127.456 gives "127.46".
    /// </summary>
    private static string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Null becomes an empty string. '&amp;' is replaced first so the entities added by the later
    /// replacements are not escaped a second time.
    /// </summary>
    private static string Esc(string? s) => (s ?? "")
        .Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
    /// <summary>
    /// A string longer than max keeps its first max characters plus an ellipsis, so the result is
    /// max+1 characters long.
    /// </summary>
    private static string Trunc(string s, int max) => s.Length > max ? s[..max] + "…" : s;
}
