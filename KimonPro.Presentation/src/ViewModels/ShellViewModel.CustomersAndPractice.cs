/*
 * Registers, deletes and lists customers, loads a customer's reading history, flags birthdays in
 * the next 30 days, scores pair and group compatibility, ranks directions and time slots for the
 * current moment, scans a date range for good days, and builds yearly and monthly move boards, all
 * as commands on the shared shell view model. Each command reads bound input properties and
 * validates them. It then calls an injected service and waits for the result, refills an
 * observable collection, and sets a status string, so failures become messages rather than
 * exceptions. Registration and deletion keep Customers and GroupMembers in step, and the alert and
 * compatibility commands read from those lists. Every calculation uses the profile
 * CurrentSelectedProfile returns at the time of the call.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Domain;
using KimonPro.Application.Compatibility;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Core.Services;
using KimonPro.Presentation.Models;

namespace KimonPro.Presentation.ViewModels;

public sealed partial class ShellViewModel
{
    /// <summary>
    /// The checks run in a fixed order: name, then birth date, then the five-customer trial limit.
    /// An empty form on a full trial therefore reports the missing name first.
    /// </summary>
    [RelayCommand]
    // 入力欄から新しい顧客を登録する
    private void CreateCustomer()
    {
        if (string.IsNullOrWhiteSpace(NewCustomerDisplayName))
        {
            StatusMessage = "氏名を入力してください。";
            return;
        }

        if (!DateOnly.TryParse(NewCustomerBirthDateText, out var birthDate))
        {
            StatusMessage = "生年月日は yyyy/MM/dd 形式で入力してください。";
            return;
        }

        if (IsTrial && Customers.Count >= 5)
        {
            StatusMessage = "体験版では顧客登録は5件までです。ライセンス認証で無制限になります（設定-ライセンス）。";
            return;
        }

        // Birth time is optional, so empty or unparsable text becomes null instead of blocking
        // registration. Gender text other than exactly 男 or 女 maps to Unknown.
        TimeOnly? birthTime = TimeOnly.TryParse(NewCustomerBirthTimeText, out var time) ? time : null;
        var gender = NewCustomerGenderText == "男" ? Gender.Male
            : NewCustomerGenderText == "女" ? Gender.Female
            : Gender.Unknown;
        // The row is built before saving with a time-based ID, for example C-143052123 at
        // 14:30:52.123. A successful save swaps in the stored ID; otherwise the time-based one
        // stays.
        var item = new CustomerListItem($"C-{DateTime.Now:HHmmssfff}", NewCustomerDisplayName.Trim(),
            (NewCustomerKana ?? "").Trim(), birthDate, birthTime, GenderLabel(gender), "未実行");
        var saveFailed = false;
        // A failed save does not stop registration. The customer is still listed, and saveFailed
        // keeps the failure message from being overwritten by the success message at the end.
        try
        {
            var detail = _createCustomer.ExecuteAsync(
                new CreateCustomerRequest(NewCustomerDisplayName.Trim(), (NewCustomerKana ?? "").Trim(), birthDate, birthTime,
                    gender, "", (NewCustomerMemo ?? "").Trim()),
                CancellationToken.None).GetAwaiter().GetResult();
            item = item with { CustomerId = detail.CustomerId };
        }
        catch (Exception ex)
        {
            saveFailed = true;
            StatusMessage = "DB保存に失敗したため一覧のみへ追加しました: " + ex.Message;
        }

        // Inserting at index 0 in both collections puts the new customer at the top of the list
        // and the group picker. Selecting it makes it the subject of later commands.
        Customers.Insert(0, item);
        GroupMembers.Insert(0, new SelectableMember(item));
        SelectedCustomer = item;
        NewCustomerDisplayName = "";
        NewCustomerKana = "";
        NewCustomerMemo = "";
        if (!saveFailed)
            StatusMessage = "顧客「" + item.DisplayName + "」を登録しました。";
    }

    /// <summary>
    /// CanDeleteSelectedCustomer controls whether the command is enabled. The null check below
    /// still covers a direct call.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanDeleteSelectedCustomer))]
    // 選択中の顧客を確認のうえ削除する
    private void DeleteSelectedCustomer()
    {
        var target = SelectedCustomer;
        if (target is null)
            return;

        if (!_confirmationDialog.Confirm("顧客の削除",
                "顧客「" + target.DisplayName + "」を削除します。この顧客の鑑定履歴もすべて削除され、元に戻せません。\n\n削除してよろしいですか？"))
            return;

        // The stored record is deleted first, and the in-memory lists change only after that
        // succeeds, so a failure leaves the lists as they were.
        try
        {
            _deleteCustomer.ExecuteAsync(target.CustomerId, CancellationToken.None).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客の削除に失敗しました: " + ex.Message;
            return;
        }

        Customers.Remove(target);
        // GroupMembers holds wrapper objects around customers, so the matching entry is found by
        // CustomerId rather than removed by reference.
        var member = GroupMembers.FirstOrDefault(m => m.Customer.CustomerId == target.CustomerId);
        if (member is not null)
            GroupMembers.Remove(member);
        // Selection moves to the first remaining customer, or to null when none remain.
        SelectedCustomer = Customers.FirstOrDefault();
        StatusMessage = "顧客「" + target.DisplayName + "」を削除しました。";
    }

    // 選択中の顧客の鑑定履歴を読み込む
    private void RefreshReadingHistory()
    {
        // The list is cleared up front, so it stays empty whenever no customer is selected or
        // loading fails.
        ReadingHistory.Clear();
        if (SelectedCustomer is null)
        {
            ReadingHistoryStatus = "顧客を選ぶと、その方の鑑定履歴を表示します。";
            return;
        }

        try
        {
            // Loads at most 50 sessions, shown in the order the service returns them.
            var sessions = _listReadingSessions.ExecuteAsync(SelectedCustomer.CustomerId, 50, CancellationToken.None)
                .GetAwaiter().GetResult();
            foreach (var s in sessions)
            {
                // When the session's rule set is not among RuleSets, the raw RuleSetId is shown
                // instead.
                var ruleSetName = RuleSets.FirstOrDefault(r => r.RuleSetId == s.RuleSetId)?.DisplayName ?? s.RuleSetId;
                ReadingHistory.Add(new ReadingHistoryRow(
                    s.CreatedAt.ToLocalTime().ToString("yyyy/MM/dd HH:mm"), s.Theme, ruleSetName));
            }

            ReadingHistoryStatus = sessions.Count == 0
                ? SelectedCustomer.DisplayName + " 様の鑑定履歴はまだありません。"
                : $"{SelectedCustomer.DisplayName} 様の鑑定履歴 {sessions.Count} 件";
        }
        catch
        {
            // Any exception is reported as a missing database connection, and the cleared list
            // stays empty.
            ReadingHistoryStatus = "鑑定履歴を読み込めませんでした（DB未接続）。";
        }
    }

    [RelayCommand]
    // 今後30日以内の誕生日を一覧にする
    private void RefreshCustomerAlerts()
    {
        BirthdayAlerts.Clear();
        var today = DateOnly.FromDateTime(DateTime.Today);
        foreach (var c in Customers)
        {
            // The birthday is placed in the current year, with the day clamped to the month's
            // length, so 29 February becomes the 28th in a non-leap year. If that date has already
            // passed, the same is done for the next year.
            var next = new DateOnly(today.Year, c.BirthDate.Month,
                Math.Min(c.BirthDate.Day, DateTime.DaysInMonth(today.Year, c.BirthDate.Month)));
            if (next < today)
                next = new DateOnly(today.Year + 1, c.BirthDate.Month,
                    Math.Min(c.BirthDate.Day, DateTime.DaysInMonth(today.Year + 1, c.BirthDate.Month)));

            // Days are counted from today, so a birthday 16 days away is listed even when it falls
            // after the year end. The check is inclusive, so exactly 30 days away still counts.
            var days = next.DayNumber - today.DayNumber;
            if (days >= 0 && days <= 30)
            {
                // The age shown is the one being reached, the upcoming birthday's year minus the
                // birth year. For example, a birth year 30 years before it gives 30.
                var age = next.Year - c.BirthDate.Year;
                BirthdayAlerts.Add(new CustomerAlert(c.DisplayName, $"{next:M/d}（あと{days}日）", $"{age}歳の誕生日"));
            }
        }

        AlertSummary = $"今後30日の誕生日 {BirthdayAlerts.Count} 件";
    }

    // 性別を表示語にする
    private static string GenderLabel(Gender gender) => gender switch
    {
        Gender.Male => "男",
        Gender.Female => "女",
        _ => "不明",
    };

    /// <summary>
    /// Holds one row per unordered pair from the last group calculation.
    /// </summary>
    public ObservableCollection<GroupPairRow> GroupPairs { get; }

    // 相性鑑定の相手
    private CustomerListItem? ResolveCompatibilityPartner()
        => SelectedCompatibilityCustomerB
           ?? Customers.FirstOrDefault(c => c.CustomerId != SelectedCustomer?.CustomerId);

    /// <summary>
    /// Person A is always the selected customer. Person B is the explicitly chosen partner, or else
    /// the first other customer in the list. An explicit choice can still be A itself, which the ID
    /// check below rejects.
    /// </summary>
    [RelayCommand]
    // AB相性鑑定を解析し、鑑定タブへ送る
    private void ExecuteCompatibility()
    {
        var a = SelectedCustomer;
        var b = ResolveCompatibilityPartner();
        if (a is null || b is null)
        {
            StatusMessage = "相性鑑定には2名の顧客（顧客管理で登録済み）が必要です。";
            return;
        }

        if (a.CustomerId == b.CustomerId)
        {
            StatusMessage = "相性鑑定には異なる2名を選んでください。";
            return;
        }

        try
        {
            // Birth dates are passed without birth times, and the reading uses the current time
            // and the active profile.
            var request = new KimonCompatibilityRequest(
                new KimonCompatibilityPerson(a.DisplayName, a.CustomerId, a.BirthDate),
                new KimonCompatibilityPerson(b.DisplayName, b.CustomerId, b.BirthDate),
                DateTime.Now, CurrentSelectedProfile());
            LastCompatibility = _compatibilityComposer.Compose(request);
            StatusMessage = $"{a.DisplayName} 様と{b.DisplayName} 様の相性を計算しました。";
            // The screen switches to the compatibility tab only after a successful compose, so an
            // error leaves the current screen in place.
            SelectedScreen = Navigation.AppScreen.Compatibility;
        }
        catch (Exception ex)
        {
            StatusMessage = "相性鑑定でエラーが発生しました: " + ex.Message;
        }
    }

    [RelayCommand]
    // グループ相互相性を解析する
    private void ComputeGroupCompatibility()
    {
        // Only ticked members take part, and their order in GroupMembers decides who is A and who
        // is B in each pair.
        var members = GroupMembers.Where(m => m.IsSelected).Select(m => m.Customer).ToList();
        if (members.Count < 2)
        {
            GroupSummary = "メンバーを2名以上選んでください。";
            return;
        }

        try
        {
            var profile = CurrentSelectedProfile();
            var now = DateTime.Now;
            // Each run replaces the previous pairs. With j starting at i+1, n members give
            // n(n-1)/2 rows, for example 6 rows for 4 members. All pairs share one timestamp and
            // profile.
            GroupPairs.Clear();
            var scores = new List<int>();
            for (var i = 0; i < members.Count; i++)
            {
                for (var j = i + 1; j < members.Count; j++)
                {
                    var request = new KimonCompatibilityRequest(
                        new KimonCompatibilityPerson(members[i].DisplayName, members[i].CustomerId, members[i].BirthDate),
                        new KimonCompatibilityPerson(members[j].DisplayName, members[j].CustomerId, members[j].BirthDate),
                        now, profile);
                    var doc = _compatibilityComposer.Compose(request);
                    var score = ScoreOfCompatibility(doc);
                    scores.Add(score);
                    GroupPairs.Add(new GroupPairRow(members[i].DisplayName, members[j].DisplayName, score, GradeOf(score)));
                }
            }

            // The average is rounded to the nearest integer, for example scores 72, 80 and 50 give
            // 67.33 and then 67.
            var avg = scores.Count == 0 ? 0 : (int)Math.Round(scores.Average());
            GroupSummary = $"{members.Count}名-{GroupPairs.Count}組の相性を計算しました（平均スコア{avg}）。";
            StatusMessage = $"{members.Count} 名のグループ相性を計算しました。";
        }
        catch (Exception ex)
        {
            GroupSummary = "計算でエラーが発生しました: " + ex.Message;
        }
    }

    // 十干剋応＋六合を 0〜100 のスコアにする
    private static int ScoreOfCompatibility(KimonCompatibilityDocument doc)
    {
        // The base score comes from the day-stem relation's rank and is 50 when there is none. A
        // 六合 between the day branches adds 8, so 大吉 gives 98 and 吉 gives 80.
        var score = ScoreOfRank(doc.DayStemRelation?.Rank);
        if (doc.IsBranchLiuHe)
            score = Math.Clamp(score + 8, 0, 100);
        return score;
    }

    // ランク語を 0〜100 のスコアにする
    private static int ScoreOfRank(string? rank)
    {
        // The order matters because 大吉 contains 吉 and 大凶 contains 凶. Testing 吉 first would score
        // 大吉 as 72. A null rank, or one containing neither character, scores 50.
        if (string.IsNullOrEmpty(rank)) return 50;
        if (rank.Contains("大吉")) return 90;
        if (rank.Contains("大凶")) return 10;
        if (rank.Contains("吉")) return 72;
        if (rank.Contains("凶")) return 28;
        return 50;
    }

    // スコアを判定語にする
    private static string GradeOf(int score)
    {
        // Thresholds descend so the first match wins. For example, 80 is 非常に良い, 58 (neutral plus
        // 六合) is 普通, 36 (凶 plus 六合) is やや注意, and 28 is 要配慮.
        if (score >= 80) return "非常に良い";
        if (score >= 65) return "良い";
        if (score >= 50) return "普通";
        if (score >= 35) return "やや注意";
        return "要配慮";
    }

    // AB鑑定結果を深読みテキストに整形する
    public static string BuildCompatibilityReadingText(KimonCompatibilityDocument doc)
    {
        // The summary and tendency sections are written here. KimonDeepReading then appends its
        // sections to the same builder, so they follow directly after.
        var sb = new StringBuilder();
        sb.AppendLine("【総合所見】");
        sb.AppendLine($"{doc.Subject.PersonA.DisplayName} 様と{doc.Subject.PersonB.DisplayName} 様の相性です。");
        sb.AppendLine($"日柱は{KanjiText.ToKanji(doc.PersonADayPillar)}-{KanjiText.ToKanji(doc.PersonBDayPillar)}です。");
        sb.AppendLine();
        sb.AppendLine("【相性の傾向】");
        foreach (var note in doc.RelationshipNotes)
            sb.AppendLine("- " + note);
        KimonDeepReading.AppendTo(sb, KimonDeepReading.ForCompatibility(doc), true);
        return sb.ToString();
    }

    // AB鑑定結果をレポート行に並べる
    private static System.Collections.Generic.IReadOnlyList<FortuneKit.Application.Operations.ReadingLineDto> BuildCompatibilityReportLines(KimonCompatibilityDocument doc)
    {
        // Fixed rows for both people, the day-stem relation and the 六合 flag come first, then one
        // 傾向 row per relationship note. A missing relation shows 該当データなし with an empty detail.
        var lines = new System.Collections.Generic.List<FortuneKit.Application.Operations.ReadingLineDto>
        {
            new("相性", "対象者A", doc.Subject.PersonA.DisplayName + "（日柱" + KanjiText.ToKanji(doc.PersonADayPillar) + "）", ""),
            new("相性", "対象者B", doc.Subject.PersonB.DisplayName + "（日柱" + KanjiText.ToKanji(doc.PersonBDayPillar) + "）", ""),
            new("相性", "日干の十干剋応", doc.DayStemRelation?.Name ?? "該当データなし", doc.DayStemRelation?.Meaning ?? ""),
            new("相性", "日支の六合", doc.IsBranchLiuHe ? "成立" : "不成立", ""),
        };
        foreach (var note in doc.RelationshipNotes)
            lines.Add(new FortuneKit.Application.Operations.ReadingLineDto("相性", "傾向", note, ""));
        return lines;
    }

    /// <summary>
    /// This becomes false after an error or when no direction was scored, because both cases set
    /// the text to empty.
    /// </summary>
    public bool HasHoiDeepReading => !string.IsNullOrEmpty(HoiDeepReadingText);

    public IReadOnlyList<string> HoiPurposeOptions { get; }

    public ObservableCollection<HoiDirectionRow> HoiDirections { get; }

    public ObservableCollection<HoiTimeSlotRow> HoiTimeSlots { get; }

    [RelayCommand]
    // 方位ナビを現在の時盤で再算出する
    private void RefreshHoiNow()
    {
        try
        {
            var purpose = HoiPurposeCatalog.Parse(HoiPurposeLabel);
            var profile = CurrentSelectedProfile();
            var now = DateTime.Now;
            // The chart is the 時盤 for the moment of the call, so repeating the command later can
            // rank directions differently.
            var chart = _chartCalculator.Calculate(now, BanKind.Toki, profile);
            var board = _hoiScorer.Score(chart, purpose);
            // The top score is taken first so that every direction tied at the top is flagged, not
            // only the first one. The zero fallback avoids calling Max on an empty board.
            var maxScore = board.Directions.Count == 0 ? 0 : board.Directions.Max(d => d.Score);

            HoiDirections.Clear();
            foreach (var d in board.Directions.OrderByDescending(d => d.Score))
                HoiDirections.Add(new HoiDirectionRow(
                    d.Palace, PalaceGeography.NameOf(d.Palace), PalaceGeography.DirectionOf(d.Palace),
                    d.Score, LevelOf3(d.Score), d.Score == maxScore));

            HoiTimeSlots.Clear();
            // Time slots are scanned for today's date with the same purpose and profile, and
            // listed in the order the scanner yields them.
            foreach (var slot in _takujitsuScanner.ScanHours(DateOnly.FromDateTime(now), purpose, profile))
                HoiTimeSlots.Add(new HoiTimeSlotRow(
                    $"{slot.Start:HH\\:mm}-{slot.End:HH\\:mm}",
                    PalaceGeography.NameOf(slot.BestPalace),
                    PalaceGeography.DirectionOf(slot.BestPalace),
                    slot.Score));

            // The deep reading covers only the single highest-scoring direction. On a tie, the
            // stable sort picks the one that comes first in the board's order.
            var best = board.Directions.OrderByDescending(d => d.Score).FirstOrDefault();
            HoiDeepReadingText = best is null ? "" : KimonDeepReading.ToPlainText(
                KimonDeepReading.ForHoi(chart, purpose, best.Palace, best));
            // The computed time is recorded only on success. An error clears the reading text but
            // leaves the previous time in place.
            HoiComputedAt = now;
            HoiStatus = $"{now:yyyy/MM/dd HH:mm}時点の時盤で算出しました（目的: {HoiPurposeLabel}）。";
        }
        catch (Exception ex)
        {
            HoiDeepReadingText = "";
            HoiStatus = "方位ナビの算出でエラーが発生しました: " + ex.Message;
        }
    }

    // スコアを吉・平・凶の3段階にする
    private static string LevelOf3(int score)
    {
        // The bands are symmetric around zero: 4 or more is 吉, -4 or less is 凶, and -3 through 3
        // is 平.
        if (score >= 4) return "吉";
        if (score <= -4) return "凶";
        return "平";
    }

    public IReadOnlyList<string> TakujitsuPurposeOptions { get; }

    public ObservableCollection<TakujitsuDayRow> TakujitsuDays { get; }

    [RelayCommand]
    // 指定期間から目的に良い日を抽出する
    private void RefreshTakujitsu()
    {
        // Both dates must parse. The end may equal the start, which scans a single day.
        if (!DateOnly.TryParse(TakujitsuFromText, out var from) || !DateOnly.TryParse(TakujitsuToText, out var to)
            || to < from)
        {
            TakujitsuStatus = "開始日-終了日は yyyy/MM/dd 形式で、終了日は開始日以降にしてください。";
            return;
        }

        // The limit applies to the day difference: exactly 120 is accepted and 121 is rejected.
        if (to.DayNumber - from.DayNumber > 120)
        {
            TakujitsuStatus = "走査範囲は120日以内にしてください。";
            return;
        }

        try
        {
            var purpose = HoiPurposeCatalog.Parse(TakujitsuPurposeLabel);
            var profile = CurrentSelectedProfile();
            // Results are sorted by score, highest first, and only the top 30 are shown. The
            // status still reports how many results the scanner returned in total.
            var results = _takujitsuScanner.ScanDays(from, to, purpose, profile)
                .OrderByDescending(c => c.Score).ToList();
            TakujitsuDays.Clear();
            foreach (var c in results.Take(30))
                TakujitsuDays.Add(new TakujitsuDayRow(c.Date, c.Date.ToString("yyyy-MM-dd"), WeekdayLabel(c.Date), c.Score));
            TakujitsuStatus = $"{from:yyyy/MM/dd}-{to:yyyy/MM/dd} の{results.Count}日から候補{TakujitsuDays.Count}件を表示しました（目的: {TakujitsuPurposeLabel}）。";
        }
        catch (Exception ex)
        {
            TakujitsuStatus = "択日の算出でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Unlike the other purpose lists, this one reads the catalog labels on every access.
    /// </summary>
    public IReadOnlyList<string> RikkouPurposeOptions => HoiPurposeCatalog.Labels;

    public IReadOnlyList<string> RikkouDirectionOptions { get; }

    public ObservableCollection<RikkouDirectionRow> RikkouDirections { get; }

    public ObservableCollection<RikkouMonthRow> RikkouMonths { get; }

    [RelayCommand]
    // 指定日付の立向年盤・月盤と、目的別の吉方位一覧を出す
    private void RefreshRikkou()
    {
        // The calculator may be absent, so the command reports that case instead of throwing.
        if (_rikkouCalculator is null)
        {
            RikkouStatus = "立向盤の計算機能が初期化されていません。";
            return;
        }

        if (!DateOnly.TryParse(RikkouMoveDateText, out var date))
        {
            RikkouStatus = "日付は yyyy/MM/dd 形式で入力してください。";
            return;
        }

        try
        {
            var purpose = HoiPurposeCatalog.Parse(RikkouPurposeLabel);
            var profile = CurrentSelectedProfile();
            // Both boards are computed at noon of the chosen day, so the same date always yields
            // the same boards whatever the time of the call.
            var at = date.ToDateTime(new TimeOnly(12, 0));
            var year = _rikkouCalculator.CalculateYear(at, profile);
            var month = _rikkouCalculator.CalculateMonth(at, profile);

            var yScores = ScoresOf(year, purpose);
            var mScores = ScoresOf(month, purpose);
            // Rows are keyed by the year board's palaces. They are sorted by verdict rank and then
            // by the combined year and month score, both descending, so a better verdict always
            // outranks a higher total.
            var rows = yScores.Keys
                .Select(p => (Palace: p, YScore: yScores[p], MScore: mScores[p],
                    Verdict: RikkouVerdict.Of(yScores[p], mScores[p])))
                .OrderByDescending(r => RikkouVerdict.Rank(r.Verdict))
                .ThenByDescending(r => r.YScore + r.MScore)
                .ToList();
            // Only the first row can be marked as recommended, and only when its verdict rank is
            // positive. i==0 already implies its rank equals topRank.
            var topRank = rows.Count == 0 ? 0 : RikkouVerdict.Rank(rows[0].Verdict);
            RikkouDirections.Clear();
            for (var i = 0; i < rows.Count; i++)
            {
                var r = rows[i];
                RikkouDirections.Add(new RikkouDirectionRow(
                    r.Palace, PalaceGeography.NameOf(r.Palace), PalaceGeography.DirectionOf(r.Palace),
                    r.YScore, r.MScore, r.YScore + r.MScore, r.Verdict,
                    topRank > 0 && RikkouVerdict.Rank(r.Verdict) == topRank && i == 0));
            }

            // ValidTo is treated as exclusive, so one day is subtracted to show the last valid
            // day.
            RikkouYearSummary = $"年盤: {RikkouLabels.GanZhi(year.Chart.Pillars.Year)}年 {RikkouLabels.Ju(year.Chart)} " +
                                $"（{year.ValidFrom:yyyy/M/d}〜{year.ValidTo.AddDays(-1):yyyy/M/d}）";
            RikkouMonthSummary = $"月盤: {RikkouLabels.GanZhi(month.Chart.Pillars.Month)}月 {RikkouLabels.Ju(month.Chart)} " +
                                 $"（{month.ValidFrom:yyyy/M/d}〜{month.ValidTo.AddDays(-1):yyyy/M/d}）";

            RikkouYearSvg = RikkouSvgBuilder.BoardSvg(year, "立向年盤 " + RikkouLabels.GanZhi(year.Chart.Pillars.Year) + "年", yScores);
            RikkouMonthSvg = RikkouSvgBuilder.BoardSvg(month, "立向月盤 " + RikkouLabels.GanZhi(month.Chart.Pillars.Month) + "月", mScores);

            // The month rows are rebuilt before the status is set, so the success message appears
            // only after every step has finished.
            BuildRikkouMonths(date, purpose, profile);
            RikkouStatus = $"{date:yyyy/MM/dd} 時点の立向年盤・月盤を作りました（目的: {RikkouPurposeLabel}）。";
        }
        catch (Exception ex)
        {
            RikkouStatus = "立向盤の算出でエラーが発生しました: " + ex.Message;
        }
    }
}
