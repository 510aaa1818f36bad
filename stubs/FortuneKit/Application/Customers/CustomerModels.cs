// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using FortuneKit.Domain;

namespace FortuneKit.Application.Customers;

/// <summary>顧客検索の条件（空のキーワードは全件）。</summary>
public sealed record CustomerSearchQuery(string Keyword, int Limit, int Offset);

/// <summary>顧客一覧の一行。直近の鑑定テーマは鑑定が無ければ null。</summary>
public sealed record CustomerListItemDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string? LastReadingTheme,
    DateTimeOffset UpdatedAt);

/// <summary>顧客の新規登録内容。</summary>
public sealed record CreateCustomerRequest(
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string Contact,
    string Memo);

/// <summary>鑑定一回分の記録内容。</summary>
public sealed record CreateReadingSessionRequest(
    string CustomerId,
    string RuleSetId,
    string Theme,
    string Question,
    string ChartSummary,
    string ReadingText,
    string OutputPath,
    string Memo);

/// <summary>保存済みの鑑定記録一件（流派・テーマ・記録日時）。</summary>
public sealed record ReadingSessionDto(string RuleSetId, string Theme, DateTimeOffset CreatedAt);

/// <summary>顧客と鑑定記録の保存先。</summary>
public interface ICustomerRepository
{
    Task EnsureSchemaAsync(CancellationToken cancellationToken);

    Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery query, CancellationToken cancellationToken);

    Task<CustomerListItemDto> CreateAsync(CreateCustomerRequest request, CancellationToken cancellationToken);

    Task DeleteAsync(string customerId, CancellationToken cancellationToken);

    Task AddSessionAsync(CreateReadingSessionRequest request, CancellationToken cancellationToken);

    Task<IReadOnlyList<ReadingSessionDto>> ListSessionsAsync(string customerId, int limit, CancellationToken cancellationToken);
}
