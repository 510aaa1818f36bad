namespace KimonPro.Core.Domain;

/// <summary>月建（節気）判定の結果。</summary>
/// <param name="TermId">現在月の節気ID（例: "daikan"）。</param>
/// <param name="TermName">現在月の節気名（冬至 など）。</param>
/// <param name="OnsetJst">現在月の節入りJST。</param>
/// <param name="NextTermId">次の節気ID。</param>
/// <param name="NextTermName">次の節気名。</param>
/// <param name="NextOnsetJst">次の節入りJST。</param>
public readonly record struct SolarTermInfo(
    string TermId,
    string TermName,
    DateTime OnsetJst,
    string NextTermId,
    string NextTermName,
    DateTime NextOnsetJst);
