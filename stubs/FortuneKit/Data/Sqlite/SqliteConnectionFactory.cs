// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Sqlite;

/// <summary>暗号化データベースの場所と鍵（パスフレーズ）。</summary>
public sealed record SqliteDataOptions(string DatabasePath, string PassphraseOrKey);

/// <summary>鍵を当てた接続を開く。</summary>
public interface ISqliteConnectionFactory
{
    Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// SQLite3 Multiple Ciphers（SQLitePCLRaw バンドル）で暗号化したファイルを開く。
/// 開いた直後の最初の文で PRAGMA key を当て、続けて外部キー制約を有効にする。
/// 接続プールは使わない（復元でファイルを置き換えるとき、開いたままの接続を残さないため）。
/// </summary>
public sealed class SqliteConnectionFactory(SqliteDataOptions options) : ISqliteConnectionFactory
{
    private static readonly object InitGate = new();
    private static bool _initialized;
    private string? _keyPragma;

    /// <summary>SQLite3MC のネイティブライブラリを一度だけ読み込む。</summary>
    private static void EnsureProvider()
    {
        lock (InitGate)
        {
            if (!_initialized)
            {
                SQLitePCL.Batteries_V2.Init();
                _initialized = true;
            }
        }
    }

    public async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken = default)
    {
        EnsureProvider();
        var keyPragma = _keyPragma ??= BuildKeyPragma(options.PassphraseOrKey);
        var fullPath = Path.GetFullPath(options.DatabasePath);
        var directory = Path.GetDirectoryName(fullPath);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = fullPath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Pooling = false,
        }.ToString();
        var connection = new SqliteConnection(connectionString);
        try
        {
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using (var command = connection.CreateCommand())
            {
                command.CommandText = keyPragma;
                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                command.CommandText = "PRAGMA foreign_keys = ON;";
                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }

            return connection;
        }
        catch
        {
            await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// PRAGMA はパラメーターを取れないので、鍵をパラメーターで渡した quote() で SQL の文字列にする。
    /// 暗号化済みファイルでは鍵を当てる前の文が失敗するため、quote() は別のメモリ上の接続で行う。
    /// </summary>
    private static string BuildKeyPragma(string key)
    {
        using var memory = new SqliteConnection("Data Source=:memory:");
        memory.Open();
        using var command = memory.CreateCommand();
        command.CommandText = "SELECT quote($key);";
        command.Parameters.AddWithValue("$key", key);
        return "PRAGMA key = " + (string)command.ExecuteScalar()! + ";";
    }
}
