// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.Application.Practice;

/// <summary>予約台帳の表を用意する。何度呼んでもよい。</summary>
public sealed class InitializePracticeStoreUseCase(IPracticeRepository repository)
{
    public Task ExecuteAsync(CancellationToken cancellationToken = default) => repository.EnsureSchemaAsync(cancellationToken);
}

/// <summary>予約を登録し、保存した内容を返す。</summary>
public sealed class CreateAppointmentUseCase(IPracticeRepository repository)
{
    public Task<AppointmentDto> ExecuteAsync(CreateAppointmentRequest request, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("予約者名を入力してください。", nameof(request));
        }

        return repository.CreateAsync(request, cancellationToken);
    }
}

/// <summary>予約を新しい順に、最大 limit 件返す。</summary>
public sealed class ListAppointmentsUseCase(IPracticeRepository repository)
{
    public Task<IReadOnlyList<AppointmentDto>> ExecuteAsync(int limit, CancellationToken cancellationToken = default) =>
        repository.ListAsync(limit, cancellationToken);
}

/// <summary>今月（現地時刻）と通算の件数・売上、今後の予約件数を集計する。</summary>
public sealed class GetRevenueSummaryUseCase(IPracticeRepository repository)
{
    public Task<RevenueSummaryDto> ExecuteAsync(CancellationToken cancellationToken = default) =>
        repository.GetSummaryAsync(DateTimeOffset.Now, cancellationToken);
}

/// <summary>今月までの直近 months か月を、古い月から一行ずつ集計する。</summary>
public sealed class GetMonthlyRevenueUseCase(IPracticeRepository repository)
{
    public Task<IReadOnlyList<MonthlyRevenueDto>> ExecuteAsync(int months, CancellationToken cancellationToken = default) =>
        repository.GetMonthlyAsync(DateTimeOffset.Now, months, cancellationToken);
}
