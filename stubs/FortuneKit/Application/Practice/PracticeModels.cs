// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.Application.Practice;

/// <summary>予約の新規登録内容。</summary>
public sealed record CreateAppointmentRequest(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);

/// <summary>今月・通算の件数と売上、今後の予約件数。</summary>
public sealed record RevenueSummaryDto(int MonthCount, long MonthRevenue, int TotalCount, long TotalRevenue, int UpcomingCount);

/// <summary>一か月分の件数と売上（Month は yyyy/MM）。</summary>
public sealed record MonthlyRevenueDto(string Month, int Count, long Revenue);

/// <summary>予約と売上の保存先。</summary>
public interface IPracticeRepository
{
    Task EnsureSchemaAsync(CancellationToken cancellationToken);

    Task<AppointmentDto> CreateAsync(CreateAppointmentRequest request, CancellationToken cancellationToken);

    Task<IReadOnlyList<AppointmentDto>> ListAsync(int limit, CancellationToken cancellationToken);

    Task<RevenueSummaryDto> GetSummaryAsync(DateTimeOffset now, CancellationToken cancellationToken);

    Task<IReadOnlyList<MonthlyRevenueDto>> GetMonthlyAsync(DateTimeOffset now, int months, CancellationToken cancellationToken);
}
