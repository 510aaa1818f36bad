// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.Application.Customers;

/// <summary>顧客台帳（データベースと表）を用意する。何度呼んでもよい。</summary>
public sealed class InitializeCustomerStoreUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(CancellationToken cancellationToken = default) => repository.EnsureSchemaAsync(cancellationToken);
}

/// <summary>氏名・かなで顧客を探す。更新の新しい順。</summary>
public sealed class SearchCustomersUseCase(ICustomerRepository repository)
{
    public Task<IReadOnlyList<CustomerListItemDto>> ExecuteAsync(CustomerSearchQuery query, CancellationToken cancellationToken = default) =>
        repository.SearchAsync(query, cancellationToken);
}

/// <summary>顧客を新しく登録する。</summary>
public sealed class CreateCustomerUseCase(ICustomerRepository repository)
{
    public Task<CustomerListItemDto> ExecuteAsync(CreateCustomerRequest request, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(request.DisplayName))
        {
            throw new ArgumentException("氏名を入力してください。", nameof(request));
        }

        return repository.CreateAsync(request, cancellationToken);
    }
}

/// <summary>顧客の登録内容の変更（デスクトップが登録するだけで、呼ぶ画面は無い）。</summary>
public sealed class UpdateCustomerUseCase;

/// <summary>顧客をその鑑定記録ごと削除する。</summary>
public sealed class DeleteCustomerUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(string customerId, CancellationToken cancellationToken = default) =>
        repository.DeleteAsync(customerId, cancellationToken);
}

/// <summary>鑑定一回分を顧客の記録に残す。</summary>
public sealed class CreateReadingSessionUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(CreateReadingSessionRequest request, CancellationToken cancellationToken = default) =>
        repository.AddSessionAsync(request, cancellationToken);
}

/// <summary>顧客の鑑定記録を新しい順に返す。</summary>
public sealed class ListReadingSessionsUseCase(ICustomerRepository repository)
{
    public Task<IReadOnlyList<ReadingSessionDto>> ExecuteAsync(string customerId, int limit, CancellationToken cancellationToken = default) =>
        repository.ListSessionsAsync(customerId, limit, cancellationToken);
}
