// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Text.Json;

namespace FortuneKit.Application.Operations;

/// <summary>鑑定者プロフィールの保存先。</summary>
public interface IPractitionerProfileStore
{
    PractitionerProfile Load();

    void Save(PractitionerProfile profile);
}

/// <summary>鑑定者プロフィールを UTF-8 の JSON ファイルに保存する。無い・読めないときは既定値を返す。</summary>
public sealed class JsonPractitionerProfileStore : IPractitionerProfileStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly string _path;
    private readonly PractitionerProfile _defaults;

    public JsonPractitionerProfileStore(string path, PractitionerProfile defaults)
    {
        _path = path;
        _defaults = defaults;
    }

    public PractitionerProfile Load()
    {
        try
        {
            if (!File.Exists(_path))
            {
                return _defaults;
            }

            return JsonSerializer.Deserialize<PractitionerProfile>(File.ReadAllText(_path), Options) ?? _defaults;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException or NotSupportedException)
        {
            return _defaults;
        }
    }

    public void Save(PractitionerProfile profile)
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(_path));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        File.WriteAllText(_path, JsonSerializer.Serialize(profile, Options));
    }
}
