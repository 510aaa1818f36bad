/*
 * Ten stems with implicit values 0 (Kinoe) to 9 (Mizunoto), so inserting a member shifts every
 * later value.
 */
namespace KimonPro.Core.Domain;

/// <summary>十干。順序は甲・乙・丙・丁・戊・己・庚・辛・壬・癸。Kinoe=甲, Kinoto=乙, ....</summary>
public enum Stem
{
    Kinoe,   // 甲
    Kinoto,  // 乙
    Hinoe,   // 丙
    Hinoto,  // 丁
    Tsuchinoe, // 戊
    Tsuchinoto,// 己
    Kanoe,   // 庚
    Kanoto,  // 辛
    Mizunoe, // 壬
    Mizunoto,// 癸
}
