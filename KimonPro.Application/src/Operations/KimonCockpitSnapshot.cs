using System.Collections.Generic;
using KimonPro.Application.Readings;
using KimonPro.Core.Domain;
using KimonPro.Text;

namespace KimonPro.Application.Operations;

/// <summary>奇門遁甲: 目的別の1行テキスト。</summary>
public sealed record KimonCockpitBest(string PurposeLabel, string Text);

/// <summary>
/// 奇門遁甲のスナップショット。
/// </summary>
public sealed record KimonCockpitSnapshot(
    string SubjectLine,
    string BoardLine,
    string ZhiLine,
    string FlagsLine,
    IReadOnlyList<KimonCockpitBest> BestByPurpose);
