// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
namespace FortuneKit.Application.Operations;

/// <summary>鑑定記録の暗号化バックアップと復元。</summary>
public interface IApplicationBackupService
{
    /// <summary>バックアップファイルを作り、その完全パスを返す。</summary>
    Task<string> CreateAsync(string backupFilePath, string passphrase, CancellationToken cancellationToken = default);

    Task RestoreAsync(string backupFilePath, string passphrase, CancellationToken cancellationToken = default);
}

/// <summary>パスフレーズで暗号化したバックアップファイルを作る。</summary>
public sealed class CreateBackupUseCase(IApplicationBackupService backup)
{
    public Task<string> ExecuteAsync(string backupFilePath, string passphrase, CancellationToken cancellationToken = default)
    {
        RequirePassphrase(passphrase);
        return backup.CreateAsync(backupFilePath, passphrase, cancellationToken);
    }

    internal static void RequirePassphrase(string passphrase)
    {
        if (string.IsNullOrWhiteSpace(passphrase))
        {
            throw new ArgumentException("バックアップのパスフレーズを入力してください。");
        }
    }
}

/// <summary>バックアップファイルから鑑定記録を戻す。パスフレーズが違えば拒否される。</summary>
public sealed class RestoreBackupUseCase(IApplicationBackupService backup)
{
    public Task ExecuteAsync(string backupFilePath, string passphrase, CancellationToken cancellationToken = default)
    {
        CreateBackupUseCase.RequirePassphrase(passphrase);
        return backup.RestoreAsync(backupFilePath, passphrase, cancellationToken);
    }
}
