// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.Application.Customers;

/// <summary>顧客台帳（データベースと表）を用意する。何度呼んでもよい。</summary>
public sealed class InitializeCustomerStoreUseCase
{
    private readonly ICustomerRepository _repository;

    public InitializeCustomerStoreUseCase(ICustomerRepository repository) => _repository = repository;

    public Task ExecuteAsync(CancellationToken cancellationToken = default) => _repository.EnsureSchemaAsync(cancellationToken);
}

/// <summary>氏名・かなで顧客を探す。更新の新しい順。</summary>
public sealed class SearchCustomersUseCase
{
    private readonly ICustomerRepository _repository;

    public SearchCustomersUseCase(ICustomerRepository repository) => _repository = repository;

    public Task<IReadOnlyList<CustomerListItemDto>> ExecuteAsync(CustomerSearchQuery query, CancellationToken cancellationToken = default) =>
        _repository.SearchAsync(query, cancellationToken);
}

/// <summary>顧客を新しく登録する。</summary>
public sealed class CreateCustomerUseCase
{
    private readonly ICustomerRepository _repository;

    public CreateCustomerUseCase(ICustomerRepository repository) => _repository = repository;

    public Task<CustomerDetailDto> ExecuteAsync(CreateCustomerRequest request, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(request.DisplayName))
        {
            throw new ArgumentException("氏名を入力してください。", nameof(request));
        }

        return _repository.CreateAsync(request, cancellationToken);
    }
}

/// <summary>顧客の登録内容を変える。</summary>
public sealed class UpdateCustomerUseCase
{
    private readonly ICustomerRepository _repository;

    public UpdateCustomerUseCase(ICustomerRepository repository) => _repository = repository;

    public Task<CustomerDetailDto> ExecuteAsync(UpdateCustomerRequest request, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(request.DisplayName))
        {
            throw new ArgumentException("氏名を入力してください。", nameof(request));
        }

        return _repository.UpdateAsync(request, cancellationToken);
    }
}

/// <summary>顧客をその鑑定記録ごと削除する。</summary>
public sealed class DeleteCustomerUseCase
{
    private readonly ICustomerRepository _repository;

    public DeleteCustomerUseCase(ICustomerRepository repository) => _repository = repository;

    public Task ExecuteAsync(string customerId, CancellationToken cancellationToken = default) =>
        _repository.DeleteAsync(customerId, cancellationToken);
}

/// <summary>鑑定一回分を顧客の記録に残す。</summary>
public sealed class CreateReadingSessionUseCase
{
    private readonly ICustomerRepository _repository;

    public CreateReadingSessionUseCase(ICustomerRepository repository) => _repository = repository;

    public Task<ReadingSessionDto> ExecuteAsync(CreateReadingSessionRequest request, CancellationToken cancellationToken = default) =>
        _repository.AddSessionAsync(request, cancellationToken);
}

/// <summary>顧客の鑑定記録を新しい順に返す。</summary>
public sealed class ListReadingSessionsUseCase
{
    private readonly ICustomerRepository _repository;

    public ListReadingSessionsUseCase(ICustomerRepository repository) => _repository = repository;

    public Task<IReadOnlyList<ReadingSessionDto>> ExecuteAsync(string customerId, int limit, CancellationToken cancellationToken = default) =>
        _repository.ListSessionsAsync(customerId, limit, cancellationToken);
}
