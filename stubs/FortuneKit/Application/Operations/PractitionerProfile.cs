// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.Application.Operations;

/// <summary>鑑定者（屋号・鑑定士名・見出し・アクセント色・紋・免責文）のプロフィール。</summary>
public sealed record PractitionerProfile(
    string BusinessName,
    string ProfessionalName,
    string HeaderLine,
    string Accent,
    string MarkText,
    string Disclaimer);
