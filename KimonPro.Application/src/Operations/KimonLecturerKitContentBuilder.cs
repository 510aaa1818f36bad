/*
 * Builds course material from a reading document and a text repository: seven explanation steps, a
 * multiple-choice quiz and a glossary-based FAQ. Step bodies come from glossary meanings, with
 * built-in fallback text when a term is missing, and the level decides which answers are masked.
 * Quiz questions get seeds derived from the reading's date and hour, so the same chart always
 * gives the same choices in the same order. The builder is stateless, and every quiz question goes
 * through the shared Quiz helper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Text;
using KimonPro.Text.Models;

namespace KimonPro.Application.Operations;

/// <summary>
/// 初心者／中級と小テストの本文を生成する（UI／導出から独立）。
/// </summary>
public static class KimonLecturerKitContentBuilder
{
    /// <summary>本文を隠す手順（2・4・5・6番）。残りは正解を表示。</summary>
    public static readonly IReadOnlyList<int> BeginnerMaskedSteps = [2, 4, 5, 6];

    public static IReadOnlyList<LecturerKitStepDto> BuildSteps(
        KimonReadingDocument doc,
        LecturerKitLevel level,
        KimonTextRepository text)
    {
        var c = doc.Chart;
        var o = doc.Overview;
        // This requires some palace to hold the Chifu deity; First throws when none does.
        var chifuPalace = doc.Palaces.First(p => p.Deity == Deity.Chifu);
        var palaceList = string.Join("／", doc.Palaces
            .OrderBy(p => p.Palace)
            .Select(p => $"{p.PalaceNameKanji}（{p.DirectionName}）＝{p.StarName}・{p.DoorName}・{p.DeityName}"));

        // Returns the glossary meaning when the term is found and the fallback otherwise; the step
        // 2 reason passes an empty fallback, so nothing is appended there for a missing term.
        string GlossaryMeaning(string term, string fallback) => text.FindGlossaryTerm(term)?.Meaning ?? fallback;

        // Array position fixes the step number (index + 1), and BeginnerMaskedSteps refers to
        // those numbers, so reordering entries changes which steps are hidden.
        var steps = new (string Title, string Body, string Reason, string Answer)[]
        {
            ("節気と三元",
                GlossaryMeaning("符頭", "甲または己にあたる日を符頭とし、三元（上元・中元・下元）の判定基準にします。"),
                $"鑑定基準日時 {o.MomentJst:yyyy年M月d日 H時mm分} の直前の節気は「{o.SolarTermName}」。符頭（甲・己の日）は{o.FuTouKanji}です。",
                $"{o.SolarTermName}・{KimonToolLabels.YuanLabel(o.Yuan)}"),
            ("遁と局数",
                GlossaryMeaning("局", "節気と三元の組合せから局が一つに定まります。"),
                $"{o.SolarTermName}・{KimonToolLabels.YuanLabel(o.Yuan)}の組合せから局数表を引く。{GlossaryMeaning(c.Dun == Dun.Yang ? "陽遁" : "陰遁", "")}",
                $"{KimonToolLabels.DunLabel(o.Dun)}{o.JuNumber}局"),
            ("旬首の儀",
                GlossaryMeaning("旬首", "六十干支を十日ごとに区切った旬の最初の干支が旬首です。"),
                $"符頭 {o.FuTouKanji} を基準にその旬の旬首を定め、対応する儀（戊己庚辛壬癸）を取ります。",
                $"{o.XunshuGiKanji}（符頭 {o.FuTouKanji}）"),
            ("値符（九星の起点）",
                FirstSentence(GlossaryMeaning("値符", "その時刻を象徴する九星です。")),
                "旬首の儀が位置する宮の定位九星が値符となり、時干の宮へ移って盤全体の中心的な星として働きます。",
                $"{o.ZhiFuText}"),
            ("値使（八門の起点）",
                FirstSentence(GlossaryMeaning("値使", "その時刻を象徴する八門です。")),
                "旬首の儀が位置する宮の定位門が値使門となり、時辰の数え分だけ移動した宮に落ち着きます。",
                $"{o.ZhiShiText}"),
            ("直符（八神の起点）",
                text.FindHasshin("chokufu")?.Meaning is { } chifu ? FirstSentence(chifu) : "直符は八神の筆頭で、他の七神が巡る起点です。",
                "値符の宮に直符が置かれ、そこを起点に残りの七神が順に巡ります。",
                $"直符は{chifuPalace.PalaceNameKanji}（{chifuPalace.DirectionName}）"),
            ("八門・九星・八神の全配置",
                GlossaryMeaning("九宮", "盤面を囲む9つの区画に、八門・九星・八神を配置します。"),
                "起点（値符・値使・直符）が決まると、八宮の星・門・神が順に定まります。",
                palaceList),
        };

        return steps.Select((s, i) =>
        {
            var n = i + 1;
            // Intermediate masks every step, while beginner masks only 2, 4, 5 and 6, so for
            // example step 3 shows its answer to beginners.
            var mask = level == LecturerKitLevel.Intermediate || BeginnerMaskedSteps.Contains(n);
            return new LecturerKitStepDto(n.ToString(CultureInfo.InvariantCulture), s.Title, s.Body, s.Reason, s.Answer, mask);
        }).ToList();
    }

    public static IReadOnlyList<LecturerKitQuizDto> BuildQuiz(
        KimonReadingDocument doc,
        LecturerKitLevel level,
        KimonTextRepository text)
    {
        var c = doc.Chart;
        var moment = doc.Overview.MomentJst;
        // Packs year, month, day and hour into decimal digits, for example 2024-03-05 14h gives
        // 2024030514; each question adds its own offset so questions shuffle differently.
        var seedBase = moment.Year * 1000000 + moment.Month * 10000 + moment.Day * 100 + moment.Hour;

        var questions = new List<LecturerKitQuizDto>();

        // 値使の象意キーワード
        var door = text.FindHachimon(KimonTextKeys.ToTextId(c.ZhiShi.Item1));
        if (door != null)
        {
            // Distractors exclude the correct door by Id and remove duplicate keyword strings; a
            // different door with identical keywords is still dropped later by Quiz's used set.
            var pool = text.Hachimon.Where(d => d.Id != door.Id).Select(KeywordText).Distinct().ToList();
            questions.Add(Quiz("1", $"値使の「{door.Name}」の象意キーワードはどれ？",
                KeywordText(door), pool, seedBase + 1,
                $"{door.Name}は{door.Classification}。キーワードは「{KeywordText(door)}」です。"));
        }

        // 値符の象意キーワード
        var star = text.FindKyusei(KimonTextKeys.ToTextId(c.ZhiFu.Item1));
        if (star != null)
        {
            var pool = text.Kyusei.Where(d => d.Id != star.Id).Select(KeywordText).Distinct().ToList();
            questions.Add(Quiz("2", $"値符の「{star.Name}」の象意キーワードはどれ？",
                KeywordText(star), pool, seedBase + 2,
                $"{star.Name}の象意キーワードは「{KeywordText(star)}」です。"));
        }

        // 直符
        var chifu = text.FindHasshin("chokufu");
        if (chifu != null)
        {
            var pool = text.Hasshin.Where(d => d.Id != chifu.Id).Select(KeywordText).Distinct().ToList();
            questions.Add(Quiz("3", $"八神の筆頭「{chifu.Name}」の象意キーワードはどれ？",
                KeywordText(chifu), pool, seedBase + 3,
                $"{chifu.Name}の象意キーワードは「{KeywordText(chifu)}」です。"));
        }

        // 局数
        var correctJu = $"{KimonToolLabels.DunLabel(c.Dun)}{c.JuNumber}局";
        // Offers the other eight numbers from 1 to 9 under the same dun label, so only the number
        // distinguishes choices.
        var juPool = Enumerable.Range(1, 9).Select(n => $"{KimonToolLabels.DunLabel(c.Dun)}{n}局").Where(x => x != correctJu).ToList();
        questions.Add(Quiz("4", $"{doc.Overview.SolarTermName}・{KimonToolLabels.YuanLabel(c.Yuan)}の盤の遁と局数はどれ？",
            correctJu, juPool, seedBase + 4,
            $"局数表から{correctJu}です。節気と三元の組合せで局が定まります。"));

        // 十干剋応
        var palace = doc.Palaces.FirstOrDefault(p => p.JikkanKokuoName != null);
        if (palace != null)
        {
            var name = palace.JikkanKokuoName!;
            var pool = text.JikkanKokuo.Select(e => e.Name).Where(n => n != name).Distinct().ToList();
            questions.Add(Quiz("5", $"{palace.PalaceNameKanji}の天盤{palace.HeavenStemKanji}・地盤{palace.EarthStemKanji}の十干剋応の名はどれ？",
                name, pool, seedBase + 5,
                $"天盤{palace.HeavenStemKanji}と地盤{palace.EarthStemKanji}の組合せは「{name}」です。"));
        }

        // 格局
        var anyKak = doc.GlobalKakkyoku.Concat(doc.Palaces.SelectMany(p => p.Kakkyoku)).FirstOrDefault();
        // Prefers the first kakkyoku found, global ones before palace ones; with none, one is
        // picked by seed from the repository, and a failed lookup skips the question.
        var kakkyoku = anyKak != null ? text.FindKakkyoku(anyKak.Id) : text.Kakkyoku[Math.Abs(seedBase + 6) % text.Kakkyoku.Count];
        if (kakkyoku != null)
        {
            var meaning = FirstSentence(kakkyoku.Meaning);
            // Filters by Id and also by identical first sentence, so no wrong choice reads exactly
            // like the right one.
            var pool = text.Kakkyoku.Where(k => k.Id != kakkyoku.Id).Select(k => FirstSentence(k.Meaning)).Where(x => x != meaning).Distinct().ToList();
            questions.Add(Quiz("6", $"格局「{kakkyoku.Name}」の説明として正しいものはどれ？",
                meaning, pool, seedBase + 6,
                $"{kakkyoku.Name}は{kakkyoku.Kind}の格局です。{meaning}"));
        }

        // 旬首
        var xun = doc.Overview.XunshuGiKanji;
        var xunPool = new[] { "戊", "己", "庚", "辛", "壬", "癸" }.Where(x => x != xun).ToList();
        questions.Add(Quiz("7", $"符頭{doc.Overview.FuTouKanji}の盤の旬首の儀（戊己庚辛壬癸）はどれ？",
            xun, xunPool, seedBase + 7,
            $"旬首の儀は{xun}です。旬首に対応する儀が値符・値使を決める基準になります。"));

        // Renumbers after skipped questions; if the door and star lookups fail, the chokufu
        // question becomes 1 and the ju question 2.
        var filtered = questions
            .Select((q, i) => q with { No = (i + 1).ToString(CultureInfo.InvariantCulture) })
            .ToList();

        // Non-intermediate levels get the first four after renumbering, which need not be the
        // original questions 1–4.
        return level == LecturerKitLevel.Intermediate ? filtered : filtered.Take(4).ToList();
    }

    /// <summary>
    /// Takes glossary entries in repository order, up to maxCount, and returns fewer when the
    /// glossary is shorter.
    /// </summary>
    public static IReadOnlyList<LecturerKitFaqDto> BuildFaq(KimonTextRepository text, int maxCount = 14)
    {
        return text.Glossary.Take(maxCount)
            .Select(g => new LecturerKitFaqDto($"「{g.Term}」とは何ですか？", g.Meaning))
            .ToList();
    }

    /// <summary>象意キーワードを中点区切りで連結する。</summary>
    private static string KeywordText(ElementDomainEntry e) => string.Join("・", e.Keywords.Take(3));

    /// <summary>
    /// Cuts through the first '。' inclusive, so "A。B。" gives "A。", and returns text without one
    /// unchanged.
    /// </summary>
    private static string FirstSentence(string text)
    {
        var idx = text.IndexOf('。');
        return idx >= 0 ? text[..(idx + 1)] : text;
    }

    private static LecturerKitQuizDto Quiz(string no, string question, string correct, IReadOnlyList<string> pool, int seed, string explanation)
    {
        var choices = new List<(string Text, bool Ok)> { (correct, true) };
        var used = new HashSet<string> { correct };
        // Picks a seed-dependent starting point in the pool, for example seed 2024030518 with 8
        // entries gives 6; Max keeps an empty pool from dividing by zero and leaves only the
        // correct choice.
        var start = Math.Abs(seed) % Math.Max(1, pool.Count);
        // Walks the pool cyclically from start, stopping at four choices or when the pool is
        // exhausted, so small pools give fewer choices.
        for (var i = 0; i < pool.Count && choices.Count < 4; i++)
        {
            var candidate = pool[(start + i) % pool.Count];
            if (used.Add(candidate))
                choices.Add((candidate, false));
        }

        // Fisher–Yates shuffle with the same seed, so a given chart and hour always produce the
        // same choice order.
        var rng = new Random(seed);
        for (var i = choices.Count - 1; i > 0; i--)
        {
            var j = rng.Next(i + 1);
            (choices[i], choices[j]) = (choices[j], choices[i]);
        }

        // Four labels match the cap of four choices set in the loop above.
        var labels = new[] { "①", "②", "③", "④" };
        var items = choices.Select((x, i) => new LecturerKitQuizChoiceDto(labels[i], x.Text, x.Ok)).ToList();
        // The correct text is also passed on its own, so the answer is known without looking
        // through the labelled choices.
        return new LecturerKitQuizDto(no, question, items, correct, explanation);
    }
}
