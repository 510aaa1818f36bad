/*
 * Holds a request for a social-media card export, plus a helper that builds the card's PNG file
 * name. BuildFileName reads only the template, date, size, colour theme and week flag. Requests
 * that differ only in content, profile or output directory therefore get the same name.
 */
using System;
using FortuneKit.Application.Operations;

namespace KimonPro.Application.Operations;

/// <summary>
/// SNSカード出力要求。
/// </summary>
/// <param name="Template">テンプレート種別。</param>
/// <param name="Content">出力内容。</param>
/// <param name="Date">基準日。</param>
/// <param name="Size">カードサイズ。</param>
/// <param name="ColorTheme">色テーマ。</param>
/// <param name="Profile">署名・QR・店名用プロフィール。</param>
/// <param name="OutputDirectory">出力先ディレクトリ。</param>
/// <param name="WeekVariant">週間ヘッダの文言を切り替える。</param>
public sealed record SnsCardExportRequest(
    SnsCardTemplateKind Template,
    SnsCardContent Content,
    DateOnly Date,
    SnsCardSizeKind Size,
    SnsCardColorThemeKind ColorTheme,
    PractitionerProfile Profile,
    string OutputDirectory,
    bool WeekVariant = false);

/// <summary>
/// 出力ファイル名の命名規約。
/// </summary>
public static class SnsCardFileNaming
{
    /// <summary>
    /// <c>sns_{template}_{yyyyMMdd}_{size}_{theme}.png</c> 形式で組み立てる。
    /// 週間テンプレートは <c>sns_week-hoi_...</c> とする。
    /// </summary>
    public static string BuildFileName(SnsCardTemplateKind template, DateOnly date, SnsCardSizeKind size, SnsCardColorThemeKind colorTheme, bool weekVariant = false)
    {
        // Any template other than TodayDoor and TodayKakkyoku falls to the default arm, so
        // weekVariant changes the name only there and is ignored for the two named templates.
        var templatePart = template switch
        {
            SnsCardTemplateKind.TodayDoor => "today-door",
            SnsCardTemplateKind.TodayKakkyoku => "today-kakkyoku",
            _ => weekVariant ? "week-hoi" : "today-hoi",
        };
        // Every size other than Portrait, including undefined enum values, is named "square".
        var sizePart = size == SnsCardSizeKind.Portrait ? "portrait" : "square";
        // Any theme other than Ink and Kinari, including undefined values, is named "white".
        var themePart = colorTheme switch
        {
            SnsCardColorThemeKind.Ink => "ink",
            SnsCardColorThemeKind.Kinari => "kinari",
            _ => "white",
        };
        // For example, TodayKakkyoku with Portrait and Ink gives sns_today-kakkyoku_<eight-digit
        // yyyyMMdd date>_portrait_ink.png.
        return $"sns_{templatePart}_{date:yyyyMMdd}_{sizePart}_{themePart}.png";
    }
}
