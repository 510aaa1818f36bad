/*
 * Dun (Yang, Yin) and Yuan (Upper, Middle, Lower); each enum's first member is its default.
 */
namespace KimonPro.Core.Domain;

/// <summary>陽遁 / 陰遁。</summary>
public enum Dun
{
    Yang, // 陽遁（冬至後）
    Yin,  // 陰遁（夏至後）
}

/// <summary>局元（上元 / 中元 / 下元）。</summary>
public enum Yuan
{
    Upper,  // 上元
    Middle, // 中元
    Lower,  // 下元
}
