/*
 * Analyzes a KimonChart under a KimonProfile and returns a KimonAnalysis.
 */
using KimonPro.Core.Domain;
using KimonPro.Rulesets;

namespace KimonPro.Core.Services;

/// <summary>盤を解析する。</summary>
public interface IKimonAnalyzer
{
    KimonAnalysis Analyze(KimonChart chart, KimonProfile profile);
}
