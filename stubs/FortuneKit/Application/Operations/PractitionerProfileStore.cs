// Stand-in for the maker's shared framework (FortuneKit), which is not available: only the members this code calls.
using System.Text.Json;

namespace FortuneKit.Application.Operations;

/// <summary>鑑定者プロフィールの保存先。</summary>
public interface IPractitionerProfileStore
{
    PractitionerProfile Load();
}

/// <summary>鑑定者プロフィールを UTF-8 の JSON ファイルから読む。無い・読めないときは既定値を返す。</summary>
public sealed class JsonPractitionerProfileStore(string path, PractitionerProfile defaults) : IPractitionerProfileStore
{
    public PractitionerProfile Load()
    {
        try
        {
            if (!File.Exists(path))
            {
                return defaults;
            }

            return JsonSerializer.Deserialize<PractitionerProfile>(File.ReadAllText(path)) ?? defaults;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException or NotSupportedException)
        {
            return defaults;
        }
    }
}
