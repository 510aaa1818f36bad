/*
 * Lists four report layouts; Standard, being first, is the enum's default value.
 */
namespace KimonPro.Pdf;

    /// <summary>
    /// 鑑定結果レポートに載せる構成の種別。
    /// </summary>
    public enum KimonPdfReportKind
    {
        Standard,
        Summary,
        Houi,
        Compatibility,
    }
