// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.Domain;

/// <summary>顧客の性別。</summary>
public enum Gender
{
    Unknown = 0,
    Male = 1,
    Female = 2,
}
