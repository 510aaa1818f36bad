// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FortuneKit.Application.Operations;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Security;

/// <summary>バックアップ形式の固定語: 先頭の識別子（版を含む）、製品名、記録の種類。</summary>
public sealed record BackupFormatOptions(string Magic, string ProductLabel, string RecordLabel);

/// <summary>
/// データベースファイルを一つの暗号化ファイルへ書き出し、そこから戻す。
///
/// ファイルの形:
///   1 行目  Magic（ASCII）と改行
///   2 行目  見出し JSON（UTF-8、1 行）と改行:
///           {"product":ProductLabel,"record":RecordLabel,"createdAt":ISO-8601,"kdf":"PBKDF2-SHA256",
///            "iterations":n,"salt":base64,"cipher":"AES-256-GCM","nonce":base64,"length":平文バイト数}
///   続き    暗号文（平文と同じ長さ）、最後に 16 バイトの認証タグ
/// 鍵はパスフレーズ（UTF-8）から PBKDF2-SHA256 で 32 バイト作る。1・2 行目のバイト列を追加認証データにするので、
/// 見出しを書き換えたファイルも、パスフレーズが違うファイルも、復号の段階で拒否される。
/// 平文はデータベースファイルそのもの（データベース自体の鍵で暗号化されたまま）なので、戻した先では同じデータベース鍵で開く。
/// </summary>
public sealed class EncryptedBackupService(string databasePath, BackupFormatOptions format) : IApplicationBackupService
{
    private const int SaltSize = 16;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int KeySize = 32;
    private const int Iterations = 600_000;
    private const int MaxHeaderLineBytes = 64 * 1024;
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public async Task<string> CreateAsync(string backupFilePath, string passphrase, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(databasePath))
        {
            throw new FileNotFoundException("バックアップするデータベースがありません。", databasePath);
        }

        SqliteConnection.ClearAllPools();
        byte[] plain;
        await using (var source = new FileStream(databasePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            plain = new byte[source.Length];
            await source.ReadExactlyAsync(plain, cancellationToken).ConfigureAwait(false);
        }

        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var header = new BackupHeader(format.ProductLabel, format.RecordLabel, DateTimeOffset.Now, "PBKDF2-SHA256", Iterations,
            Convert.ToBase64String(salt), "AES-256-GCM", Convert.ToBase64String(nonce), plain.Length);
        var headerBytes = HeaderBytes(JsonSerializer.Serialize(header, Json));

        var cipher = new byte[plain.Length];
        var tag = new byte[TagSize];
        var key = DeriveKey(passphrase, salt, Iterations);
        try
        {
            using var aes = new AesGcm(key, TagSize);
            aes.Encrypt(nonce, plain, cipher, tag, headerBytes);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }

        var fullPath = Path.GetFullPath(backupFilePath);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        var temporary = fullPath + ".tmp";
        await using (var output = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            await output.WriteAsync(headerBytes, cancellationToken).ConfigureAwait(false);
            await output.WriteAsync(cipher, cancellationToken).ConfigureAwait(false);
            await output.WriteAsync(tag, cancellationToken).ConfigureAwait(false);
        }

        File.Move(temporary, fullPath, overwrite: true);
        return fullPath;
    }

    public async Task RestoreAsync(string backupFilePath, string passphrase, CancellationToken cancellationToken = default)
    {
        var data = await File.ReadAllBytesAsync(backupFilePath, cancellationToken).ConfigureAwait(false);

        var magicLine = ReadLine(data, 0, out var afterMagic);
        if (magicLine is null || magicLine != format.Magic)
        {
            throw new InvalidDataException("このアプリのバックアップファイルではありません。");
        }

        var headerLine = ReadLine(data, afterMagic, out var payloadStart);
        BackupHeader? header = null;
        try
        {
            header = headerLine is null ? null : JsonSerializer.Deserialize<BackupHeader>(headerLine, Json);
        }
        catch (JsonException)
        {
        }

        if (header is null || header.Product != format.ProductLabel || header.Record != format.RecordLabel)
        {
            throw new InvalidDataException("バックアップファイルの見出しが、このアプリの形式と一致しません。");
        }

        if (header.Kdf != "PBKDF2-SHA256" || header.Cipher != "AES-256-GCM" || header.Iterations <= 0
            || header.Length < 0 || data.Length - payloadStart != header.Length + TagSize)
        {
            throw new InvalidDataException("バックアップファイルが壊れているか、対応していない形式です。");
        }

        var salt = Convert.FromBase64String(header.Salt);
        var nonce = Convert.FromBase64String(header.Nonce);
        var plain = new byte[header.Length];
        var key = DeriveKey(passphrase, salt, header.Iterations);
        try
        {
            using var aes = new AesGcm(key, TagSize);
            aes.Decrypt(
                nonce,
                data.AsSpan(payloadStart, header.Length),
                data.AsSpan(payloadStart + header.Length, TagSize),
                plain,
                data.AsSpan(0, payloadStart));
        }
        catch (AuthenticationTagMismatchException)
        {
            throw new CryptographicException("パスフレーズが違うか、バックアップファイルが壊れています。");
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }

        SqliteConnection.ClearAllPools();
        var target = Path.GetFullPath(databasePath);
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        var temporary = target + ".restore";
        await File.WriteAllBytesAsync(temporary, plain, cancellationToken).ConfigureAwait(false);
        File.Move(temporary, target, overwrite: true);
        foreach (var leftover in new[] { target + "-journal", target + "-wal", target + "-shm" })
        {
            File.Delete(leftover);
        }
    }

    private byte[] HeaderBytes(string headerJson) =>
        Encoding.UTF8.GetBytes(format.Magic + "\n" + headerJson + "\n");

    private static byte[] DeriveKey(string passphrase, byte[] salt, int iterations) =>
        Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passphrase), salt, iterations, HashAlgorithmName.SHA256, KeySize);

    /// <summary>start から改行までを UTF-8 で読む。改行が見つからなければ null。</summary>
    private static string? ReadLine(byte[] data, int start, out int next)
    {
        var end = Array.IndexOf(data, (byte)'\n', start, Math.Min(MaxHeaderLineBytes, Math.Max(0, data.Length - start)));
        next = end + 1;
        return end < 0 ? null : Encoding.UTF8.GetString(data, start, end - start);
    }

    private sealed record BackupHeader(string Product, string Record, DateTimeOffset CreatedAt, string Kdf, int Iterations,
        string Salt, string Cipher, string Nonce, int Length);
}
