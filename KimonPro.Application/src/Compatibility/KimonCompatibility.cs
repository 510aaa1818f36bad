/*
 * Models a two-person compatibility reading: a request carries both people, a JST moment and a
 * full profile, while the composed document keeps a subject naming the profile only by id, plus a
 * shared chart and analysis, per-person day pillars and their relations.
 */
using KimonPro.Core.Domain;
using KimonPro.Rulesets;
using KimonPro.Text.Models;

namespace KimonPro.Application.Compatibility;

public sealed record KimonCompatibilitySubject(
    KimonCompatibilityPerson PersonA,
    KimonCompatibilityPerson PersonB,
    DateTime MomentJst,
    string ProfileId)
{
    /// <summary>
    /// Joins both people, the moment and the profile id into one string; a null customer id becomes
    /// "-", and the "O" format adds "Z", an offset or nothing depending on DateTime.Kind, so equal
    /// clock times with different Kind give different keys.
    /// </summary>
    public string SubjectKey => $"{PersonA.CustomerId ?? "-"}:{PersonA.DisplayName}|{PersonB.CustomerId ?? "-"}:{PersonB.DisplayName}|{MomentJst:O}|{ProfileId}";
}

public sealed record KimonCompatibilityRequest(
    KimonCompatibilityPerson PersonA,
    KimonCompatibilityPerson PersonB,
    DateTime MomentJst,
    KimonProfile Profile);

public sealed record KimonCompatibilityDocument
{
    public required KimonCompatibilitySubject Subject { get; init; }
    public required KimonChart SharedChart { get; init; }
    public required KimonAnalysis SharedAnalysis { get; init; }
    public required GanZhi PersonADayPillar { get; init; }
    public required GanZhi PersonBDayPillar { get; init; }
    public required JikkanKokuoEntry? DayStemRelation { get; init; }
    public required bool IsBranchLiuHe { get; init; }
    public required IReadOnlyList<string> RelationshipNotes { get; init; }
    public required string AiSummary { get; init; }
}
