/*
 * Nine palaces with explicit values 1 to 9, so an unset Palace field holds 0, which names no
 * palace.
 */
namespace KimonPro.Core.Domain;

/// <summary>九宮番号。1=坎 2=坤 3=震 4=巽 5=中宮 6=乾 7=兌 8=艮 9=離。数値=Lo Shu 配置の正規値(永久に変えない)。</summary>
public enum Palace
{
    Kan1 = 1,  // 坎（北）
    Kon2 = 2,  // 坤（西南）
    Shin3 = 3, // 震（東）
    Son4 = 4,  // 巽（東南）
    Chu5 = 5,  // 中宮（中心）
    Ken6 = 6,  // 乾（西北）
    Da7 = 7,   // 兌（西）
    Gon8 = 8,  // 艮（東北）
    Ri9 = 9,   // 離（南）
}
