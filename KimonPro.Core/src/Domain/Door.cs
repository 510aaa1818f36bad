/*
 * Eight doors whose values run from 0 (Kyu) to 7 (Kai), so reordering members changes their
 * values.
 */
namespace KimonPro.Core.Domain;

/// <summary>八門。Kyu=休 Sei=生 Sho=傷 To=杜 Kei=景 Shi=死 Kyo=驚 Kai=開。</summary>
public enum Door
{
    Kyu,    // 休門
    Sei,    // 生門
    Sho,    // 傷門
    To,     // 杜門
    Kei,    // 景門
    Shi,    // 死門
    Kyo,    // 驚門
    Kai,    // 開門
}
