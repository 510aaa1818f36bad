/*
 * Scores the eight outer palaces of a chart for one purpose. Three comma-separated masters are
 * loaded once in the constructor: the door/star/deity points (plus the 駅馬 bonus), the 用神 doors
 * of each purpose, and the 格局 kinds and points. Every point that is counted is returned with its
 * rationale id, so a report can explain the score.
 */
using System.Globalization;
using System.Text;
using KimonPro.Core.Domain;
using KimonPro.Rulesets;

namespace KimonPro.Core.Services;

/// <summary>
/// 方位採点。宮ごとに 八門＋九星＋八神 の点、用神の加減点、格局の加減点、門迫・六儀撃刑・三奇入墓の減点、
/// 駅馬の加点を合計し、空亡宮ではプラスの点を半分にする。
/// </summary>
public sealed class HoiScorer : IHoiScorer
{
    private const string MaStarId = "mastar";
    private const string KuBoHalfId = "kubo_half";

    /// <summary>Per-palace flag ids, in the order of IsMonpaku, IsGekikei and IsNyubo. The analyzer
    /// also lists them among the palace kakkyoku ids, so they are counted once, from the flag.</summary>
    private static readonly string[] FlagIds = ["monpaku", "rokugi_gekikei", "sanki_nyubo"];

    private readonly IKimonAnalyzer _analyzer;
    private readonly Dictionary<string, int> _points;
    private readonly Dictionary<(HoiPurpose Purpose, Door Door), (string Role, int Bonus)> _yojin;
    private readonly Dictionary<string, int> _kakkyoku;

    public HoiScorer(IKimonAnalyzer analyzer, string hoiScoreCsvPath, string yojinCsvPath, string kakkyokuCsvPath)
    {
        _analyzer = analyzer;

        // m_hoi_score.csv: rationale_id,name,class,score. Every door, star and deity id and the
        // 駅馬 bonus must be present.
        _points = new Dictionary<string, int>();
        foreach (var parts in ReadRows(hoiScoreCsvPath, 4))
        {
            _points[parts[0].Trim()] = ParseInt(parts[3], parts);
        }

        var required = Enum.GetValues<Door>().Select(DoorId)
            .Concat(Enum.GetValues<Star>().Select(StarId))
            .Concat(Enum.GetValues<Deity>().Select(DeityId))
            .Append(MaStarId);
        foreach (var id in required)
        {
            if (!_points.ContainsKey(id))
            {
                throw new InvalidOperationException($"Hoi score master lacks '{id}': {hoiScoreCsvPath}");
            }
        }

        // m_yojin.csv: purpose,door,role,bonus. Purposes are HoiPurpose names, doors are the door
        // keys of the rationale ids (seimon), roles are primary or secondary. A purpose without
        // rows has no 用神.
        var doorByKey = Enum.GetValues<Door>().ToDictionary(d => DoorId(d)["door:".Length..]);
        _yojin = new Dictionary<(HoiPurpose, Door), (string, int)>();
        foreach (var parts in ReadRows(yojinCsvPath, 4))
        {
            if (!Enum.TryParse(parts[0].Trim(), out HoiPurpose purpose)
                || !doorByKey.TryGetValue(parts[1].Trim(), out var door)
                || parts[2].Trim() is not ("primary" or "secondary"))
            {
                throw new InvalidOperationException("Invalid yojin row: " + string.Join(',', parts));
            }

            _yojin[(purpose, door)] = (parts[2].Trim(), ParseInt(parts[3], parts));
        }

        // m_kakkyoku.csv: id,name,kind,score with kind 吉格 or 凶格; all 27 analyzer ids. The name
        // is for the reader of the file.
        _kakkyoku = new Dictionary<string, int>();
        foreach (var parts in ReadRows(kakkyokuCsvPath, 4))
        {
            var kind = parts[2].Trim();
            if (kind is not ("吉格" or "凶格"))
            {
                throw new InvalidOperationException("Invalid kakkyoku kind: " + string.Join(',', parts));
            }

            _kakkyoku[parts[0].Trim()] = ParseInt(parts[3], parts);
        }

        if (_kakkyoku.Count != 27)
        {
            throw new InvalidOperationException($"Expected 27 kakkyoku rows, got {_kakkyoku.Count}.");
        }
    }

    /// <inheritdoc />
    public HoiScoreBoard Score(KimonChart chart, HoiPurpose purpose)
    {
        // The analyzer reads only the chart, which was already built under the caller's profile.
        var analysis = _analyzer.Analyze(chart, KimonProfilePresets.Standard);
        var readings = analysis.Palaces.ToDictionary(r => r.Palace);
        var maStarPalace = BaguaBranchMap.BranchToPalace[chart.MaStar];

        var directions = new List<HoiDirectionScore>();
        foreach (var palace in Enum.GetValues<Palace>().Where(p => p != Palace.Chu5))
        {
            var reading = readings.TryGetValue(palace, out var r)
                ? r
                : throw new InvalidOperationException($"The analysis has no reading for {palace}.");
            var ids = new List<string>();
            var score = 0;

            void Count(string id, int points)
            {
                ids.Add(id);
                score += points;
            }

            void CountPoints(string id) => Count(id, _points[id]);

            // 総合: door + star + deity points.
            var door = chart.Doors[palace];
            CountPoints(DoorId(door));
            CountPoints(StarId(chart.Stars[palace]));
            CountPoints(DeityId(chart.Deities[palace]));

            // The 用神 is worth its bonus only in a favourable palace (door + star + deity above zero
            // and none of 門迫・撃刑・入墓・空亡) and counts against an unfavourable one (below zero or
            // flagged); a neutral palace gives it no points. Its id is kept either way.
            if (_yojin.TryGetValue((purpose, door), out var yojin))
            {
                var flagged = reading.IsMonpaku || reading.IsGekikei || reading.IsNyubo || reading.IsKuBo;
                Count("yojin:" + yojin.Role, (score > 0 && !flagged ? 1 : score < 0 || flagged ? -1 : 0) * yojin.Bonus);
            }

            foreach (var id in reading.KakkyokuIds.Where(k => !FlagIds.Contains(k)).Concat(analysis.GlobalKakkyokuIds))
            {
                Count("kakkyoku:" + id, KakkyokuScore(id));
            }

            bool[] flags = [reading.IsMonpaku, reading.IsGekikei, reading.IsNyubo];
            foreach (var id in FlagIds.Where((_, i) => flags[i]))
            {
                Count(id, KakkyokuScore(id));
            }

            if (palace == maStarPalace)
            {
                CountPoints(MaStarId);
            }

            // 空亡 halves a positive total (integer division, so 5 becomes 2); a total of zero or
            // less is left as it is.
            if (reading.IsKuBo && score > 0)
            {
                ids.Add(KuBoHalfId);
                score /= 2;
            }

            directions.Add(new HoiDirectionScore { Palace = palace, Score = score, RationaleIds = ids });
        }

        return new HoiScoreBoard { Purpose = purpose, Directions = directions };
    }

    private int KakkyokuScore(string id) =>
        _kakkyoku.TryGetValue(id, out var row)
            ? row
            : throw new InvalidOperationException($"Kakkyoku '{id}' is not in the kakkyoku master.");

    // Rationale ids follow the enum names: Door.Kai -> door:kaimon, Star.Tenshin -> star:tenshin,
    // Deity.Kyuten -> deity:kyuten.
    private static string DoorId(Door door) => "door:" + door.ToString().ToLowerInvariant() + "mon";

    private static string StarId(Star star) => "star:" + star.ToString().ToLowerInvariant();

    private static string DeityId(Deity deity) => "deity:" + deity.ToString().ToLowerInvariant();

    private static int ParseInt(string text, string[] parts) =>
        int.TryParse(text.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value)
            ? value
            : throw new InvalidOperationException("Invalid score in row: " + string.Join(',', parts));

    /// <summary>
    /// Skips the header line and blank lines and splits on bare commas; a short row or an empty
    /// file throws.
    /// </summary>
    private static List<string[]> ReadRows(string csvPath, int minColumns)
    {
        if (!File.Exists(csvPath))
        {
            throw new FileNotFoundException("Hoi master not found: " + csvPath, csvPath);
        }

        var rows = new List<string[]>();
        foreach (var line in File.ReadLines(csvPath, Encoding.UTF8).Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            var parts = line.Split(',');
            if (parts.Length < minColumns)
            {
                throw new InvalidOperationException("Invalid hoi master row: " + line);
            }

            rows.Add(parts);
        }

        if (rows.Count == 0)
        {
            throw new InvalidOperationException("Hoi master contains no rows: " + csvPath);
        }

        return rows;
    }
}
