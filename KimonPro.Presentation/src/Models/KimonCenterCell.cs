using System.Collections.Generic;

namespace KimonPro.Presentation.Models
{
    /// <summary>H–L中宮・使者行の値オブジェクト。</summary>
    public sealed record KimonCenterCell(
        string DunLabel,
        int JuNumber,
        string YuanLabel,
        string XunshuGiKanji,
        string FuTouKanji,
        IReadOnlyList<string> FlagTexts);
}
