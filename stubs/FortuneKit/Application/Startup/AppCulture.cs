// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Globalization;

namespace FortuneKit.Application.Startup;

/// <summary>起動時のカルチャ設定。</summary>
public static class AppCulture
{
    /// <summary>
    /// 和暦（元号）カレンダーが選ばれていても、日付の入力と表示を西暦で扱えるようにする。
    /// 現在のカルチャを複製してグレゴリオ暦を設定し、スレッドと既定のカルチャに当てる。
    /// </summary>
    public static void EnsureGregorianCalendar()
    {
        var current = CultureInfo.CurrentCulture;
        if (current.DateTimeFormat.Calendar is GregorianCalendar)
        {
            return;
        }

        var culture = (CultureInfo)current.Clone();
        culture.DateTimeFormat.Calendar = new GregorianCalendar();
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }
}
