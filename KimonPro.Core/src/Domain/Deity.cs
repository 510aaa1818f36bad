/*
 * Eight deities whose values run from 0 (Chifu) to 7 (Kyuten) in declaration order.
 */
namespace KimonPro.Core.Domain;

/// <summary>八神。</summary>
public enum Deity
{
    Chifu,      // 値符
    Tota,       // 螣蛇
    Taion,      // 太陰
    Rikugo,     // 六合
    Byakko,     // 白虎
    Genbu,      // 玄武
    Kyuchi,     // 九地
    Kyuten,     // 九天
}
