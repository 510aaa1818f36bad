// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Text.Json;

namespace FortuneKit.Application.Operations;

/// <summary>アプリの小さな設定状態（PDF保存先・毎回確認・デザイン・初回診断済み）。</summary>
public sealed record AppStateSnapshot(
    string? LastPdfFolder = null,
    bool AskPdfLocationEachTime = false,
    string? DesignThemeId = null,
    bool FirstRunDiagnosticsDone = false);

/// <summary>アプリ状態の保存先。</summary>
public interface IAppStateStore
{
    AppStateSnapshot Load();

    void Update(Func<AppStateSnapshot, AppStateSnapshot> change);

    void SetLastPdfFolder(string folder);
}

/// <summary>アプリ状態を JSON ファイルで読み書きする。ファイルが無い・壊れているときは初期状態から始める。</summary>
public sealed class JsonAppStateStore(string path) : IAppStateStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly object _gate = new();

    public AppStateSnapshot Load()
    {
        lock (_gate)
        {
            try
            {
                return File.Exists(path)
                    ? JsonSerializer.Deserialize<AppStateSnapshot>(File.ReadAllText(path), Options) ?? new AppStateSnapshot()
                    : new AppStateSnapshot();
            }
            catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException or NotSupportedException)
            {
                return new AppStateSnapshot();
            }
        }
    }

    public void Update(Func<AppStateSnapshot, AppStateSnapshot> change)
    {
        lock (_gate)
        {
            var next = change(Load());
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(path, JsonSerializer.Serialize(next, Options));
        }
    }

    public void SetLastPdfFolder(string folder) => Update(s => s with { LastPdfFolder = folder });
}
