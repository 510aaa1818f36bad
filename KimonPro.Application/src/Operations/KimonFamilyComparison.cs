using KimonPro.Core.Domain;
using KimonPro.Core.Services;

namespace KimonPro.Application.Operations;

/// <summary>家族メンバー（顧客）の 1 件 — 顧客 ID、表示名と誕生日。</summary>
public sealed record KimonFamilyMember(string CustomerId, string DisplayName, DateOnly BirthDate);

/// <summary>家族メンバー間の対人関係 1 件（A から見た関係と B から見た逆方向の関係）。</summary>
public sealed record KimonFamilyPair(
    int IndexA, int IndexB,
    string NameA, string NameB,
    string DayPillarA, string DayPillarB,
    string RelationName, string RelationRank, string RelationMeaning,
    bool IsLiuHe,
    IReadOnlyList<string> Notes,
    string ReverseRelationName, string ReverseRelationRank);
