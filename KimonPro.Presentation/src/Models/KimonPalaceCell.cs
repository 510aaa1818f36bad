using KimonPro.Core.Domain;

namespace KimonPro.Presentation.Models
{
    /// <summary>
    /// XAML バインディング用の 3×3 グリッド値オブジェクト。
    /// </summary>
    public sealed record KimonPalaceCell(
        int GridRow,
        int GridCol,
        Palace Palace,
        string PalaceName,
        string DirectionName,
        string DeityName,
        string StarName,
        string HeavenStemKanji,
        string DoorName,
        string EarthStemKanji,
        bool IsZhiFu,
        bool IsZhiShi,
        bool IsChinYadore,
        bool IsKuBo,
        bool IsMaStarPalace,
        bool IsMonpaku,
        bool IsGekikei,
        bool IsNyubo,
        string KakkyokuSummary);
}
