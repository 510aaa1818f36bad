/*
 * Nine stars with implicit values 0 (Tenpo) through 8 (Tenei), in declaration order.
 */
namespace KimonPro.Core.Domain;

/// <summary>九星。</summary>
public enum Star
{
    Tenpo,  // 天蓬
    Tenzei, // 天芮
    Tensho, // 天衝
    Tenpu,  // 天輔
    Tenkin, // 天禽
    Tenshin,// 天心
    Tenchu, // 天柱
    Tennin, // 天任
    Tenei,  // 天英
}
