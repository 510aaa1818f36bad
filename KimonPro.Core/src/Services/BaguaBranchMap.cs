/*
 * Holds a fixed branch-to-palace table that HoiScorer reads to find which palace gets the 駅馬
 * bonus.
 */
using KimonPro.Core.Domain;

namespace KimonPro.Core.Services;

/// <summary>
/// 地支（支）と宮の対応。
/// 中央五宮へは対応させず、12支を外周8宮へ対応させ、四隅の宮には2支ずつ割り当てる。
/// </summary>
public static class BaguaBranchMap
{
    /// <summary>
    /// Kan1, Shin3, Ri9 and Da7 take one branch each. HoiScorer indexes this table directly, so a
    /// branch missing from it would throw.
    /// </summary>
    public static readonly IReadOnlyDictionary<Branch, Palace> BranchToPalace = new Dictionary<Branch, Palace>
    {
        [Branch.Ne] = Palace.Kan1, [Branch.Ushi] = Palace.Gon8, [Branch.Tora] = Palace.Gon8, [Branch.U] = Palace.Shin3,
        [Branch.Tatsu] = Palace.Son4, [Branch.Mi] = Palace.Son4, [Branch.Uma] = Palace.Ri9, [Branch.Hitsuji] = Palace.Kon2,
        [Branch.Saru] = Palace.Kon2, [Branch.Tori] = Palace.Da7, [Branch.Inu] = Palace.Ken6, [Branch.I] = Palace.Ken6,
    };
}
