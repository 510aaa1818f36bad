/*
 * Turns a year and month score pair into a verdict label. Rank matches the exact strings that Of
 * returns, so changing a label in one place requires changing it in the other.
 */
namespace KimonPro.Presentation.Models;

/// <summary>
/// 陸壬 方位吉凶 判定。
/// </summary>
public static class RikkouVerdict
{
    /// <summary>どちらかが -4 以下なら「凶」扱い。</summary>
    public const int Boundary = 4;

    /// <summary>年/月スコアから判定ラベルを返す。</summary>
    public static string Of(int yearScore, int monthScore)
    {
        // The bad check runs first, so year 6 and month -4 give 凶 even though their sum is 2. Year
        // 3 and month 2 sum to 5, which gives 吉.
        if (yearScore <= -Boundary || monthScore <= -Boundary)
            return "凶（避ける）";
        if (yearScore >= Boundary && monthScore >= Boundary)
            return "大吉";
        if (yearScore + monthScore >= Boundary)
            return "吉";
        return "平";
    }

    /// <summary>同月内の選定順位（大吉=3 > 吉=2 > 平=1 > 凶=0）。</summary>
    public static int Rank(string verdict) => verdict switch
    {
        "大吉" => 3,
        "吉" => 2,
        "平" => 1,
        _ => 0,
    };
}
