/*
 * Stores every client's notes as one JSON object in a single file, keyed by client ID. Each public
 * method reads the whole file, changes only that client's list, and writes the whole map back
 * through a temporary file. Notes without an identifier get one derived from their content on
 * every read, so the same note keeps the same ID across calls.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace KimonPro.Application.Operations;

public sealed class JsonCockpitNoteStore : ICockpitNoteStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private string path;

    public JsonCockpitNoteStore(string path) { this.path = path; }

    public IReadOnlyList<CockpitNoteEntry> Load(string customerId) =>
        ReadAll().GetValueOrDefault(customerId, []);

    public void Append(string customerId, CockpitNoteEntry entry)
    {
        Dictionary<string, List<CockpitNoteEntry>> map = ReadAll();
        var notes = map.TryGetValue(customerId, out var existing) ? new List<CockpitNoteEntry>(existing) : [];
        notes.Add(EnsureId(entry));
        map[customerId] = notes;
        WriteAll(map);
    }

    public void Update(string customerId, CockpitNoteEntry entry)
    {
        Dictionary<string, List<CockpitNoteEntry>> map = ReadAll();
        if (!map.TryGetValue(customerId, out var notes)) { throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。"); }
        List<CockpitNoteEntry> normalized = [.. notes.Select(EnsureId)];
        // Matching is by EntryId alone, and every loaded note has a non-blank ID, so an entry with
        // a blank EntryId never matches and ends in the exception below.
        var index = normalized.FindIndex(x => x.EntryId == entry.EntryId);
        if (index < 0) { throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。"); }
        normalized[index] = EnsureId(entry);
        map[customerId] = normalized;
        WriteAll(map);
    }

    public void Delete(string customerId, string entryId)
    {
        Dictionary<string, List<CockpitNoteEntry>> map = ReadAll();
        if (!map.TryGetValue(customerId, out var notes)) { return; }
        map[customerId] = [.. notes.Select(EnsureId).Where(x => x.EntryId != entryId)];
        // Dropping the key after the last note is removed keeps empty lists out of the file.
        if (map[customerId].Count == 0) { map.Remove(customerId); }
        WriteAll(map);
    }

    public void DeleteAll(string customerId)
    {
        Dictionary<string, List<CockpitNoteEntry>> map = ReadAll();
        // Nothing is written when the client had no notes.
        if (!map.Remove(customerId)) { return; }
        WriteAll(map);
    }

    private Dictionary<string, List<CockpitNoteEntry>> ReadAll()
    {
        // A missing file means no notes have been saved yet.
        if (!File.Exists(path)) { return []; }
        try
        {
            return (JsonSerializer.Deserialize<Dictionary<string, List<CockpitNoteEntry>>>(File.ReadAllText(path), Options) ?? [])
                .ToDictionary(pair => pair.Key, pair => pair.Value.Select(EnsureId).ToList());
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            // Failures are rethrown rather than returning an empty map, which the next write would
            // save over the existing file.
            throw new InvalidDataException("鑑定メモファイルを読み込めません。ファイルを保護したまま復旧してください: " + path, exception);
        }
    }

    private void WriteAll(Dictionary<string, List<CockpitNoteEntry>> map)
    {
        // The parent folder is created on first save.
        Directory.CreateDirectory(Path.GetDirectoryName(path) ?? throw new InvalidOperationException("鑑定メモの保存先が不正です。"));
        var temporary = path + ".tmp";
        File.WriteAllText(temporary, JsonSerializer.Serialize(map, Options));
        // Writing the complete JSON first and then moving it over the target means an interrupted
        // write leaves the previous file as it was.
        File.Move(temporary, path, overwrite: true);
    }

    /// <summary>
    /// Entries that already have an ID are returned unchanged; only blank ones get a hash-based ID.
    /// </summary>
    private static CockpitNoteEntry EnsureId(CockpitNoteEntry entry)
    {
        if (!string.IsNullOrWhiteSpace(entry.EntryId)) { return entry; }
        // The round-trip "O" format keeps the full timestamp and offset in the hashed text.
        var source = $"{entry.SavedAt:O}|{entry.Theme}|{entry.ElapsedSeconds}|{entry.Text}";
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source))).ToLowerInvariant();
        // The ID is a fixed prefix plus the first 20 hex characters of the SHA-256 digest.
        return entry with { EntryId = "N-legacy-" + hash[..20] };
    }
}
