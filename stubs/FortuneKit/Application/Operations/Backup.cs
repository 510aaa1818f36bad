// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.Application.Operations;

/// <summary>作成したバックアップファイルの場所・大きさ・作成日時。</summary>
public sealed record BackupResult(string FilePath, long SizeBytes, DateTimeOffset CreatedAt);

/// <summary>鑑定記録の暗号化バックアップと復元。</summary>
public interface IApplicationBackupService
{
    Task<BackupResult> CreateAsync(string backupFilePath, string passphrase, CancellationToken cancellationToken = default);

    Task RestoreAsync(string backupFilePath, string passphrase, CancellationToken cancellationToken = default);
}

/// <summary>パスフレーズで暗号化したバックアップファイルを作る。</summary>
public sealed class CreateBackupUseCase
{
    private readonly IApplicationBackupService _backup;

    public CreateBackupUseCase(IApplicationBackupService backup)
    {
        _backup = backup;
    }

    public Task<BackupResult> ExecuteAsync(string backupFilePath, string passphrase, CancellationToken cancellationToken = default)
    {
        RequirePassphrase(passphrase);
        return _backup.CreateAsync(backupFilePath, passphrase, cancellationToken);
    }

    internal static void RequirePassphrase(string passphrase)
    {
        if (string.IsNullOrWhiteSpace(passphrase))
        {
            throw new ArgumentException("バックアップのパスフレーズを入力してください。", nameof(passphrase));
        }
    }
}

/// <summary>バックアップファイルから鑑定記録を戻す。パスフレーズが違えば拒否される。</summary>
public sealed class RestoreBackupUseCase
{
    private readonly IApplicationBackupService _backup;

    public RestoreBackupUseCase(IApplicationBackupService backup)
    {
        _backup = backup;
    }

    public Task ExecuteAsync(string backupFilePath, string passphrase, CancellationToken cancellationToken = default)
    {
        CreateBackupUseCase.RequirePassphrase(passphrase);
        return _backup.RestoreAsync(backupFilePath, passphrase, cancellationToken);
    }
}
