/*
 * Persists the report layout as an indented JSON settings file and reads it back. Load treats a
 * missing file, unreadable or malformed JSON, or absent chapter lists as no saved layout, so
 * callers can fall back to defaults.
 */
using System.IO;
using System.Text.Json;

namespace KimonPro.Application.Operations;

/// <summary>展開PDF・印刷の構成設定。</summary>
public sealed record ReportLayoutSettings(
    IReadOnlyList<ReportChapterSetting> StandardChapters,
    IReadOnlyList<ReportChapterSetting> CompleteChapters,
    string CustomChapterTitle,
    string CustomChapterBody);

/// <summary>JSON で永続化する <see cref="IReportLayoutStore"/>。</summary>
public sealed class JsonReportLayoutStore : IReportLayoutStore
{
    private static readonly JsonSerializerOptions Options =
        new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly string _path;

    public JsonReportLayoutStore(string path) => _path = path;

    /// <summary>
    /// Returns null for a missing file, any exception during reading or parsing, or a null Standard
    /// or Complete list. Absent custom title or body become empty strings.
    /// </summary>
    public ReportLayoutSettings? Load()
    {
        try
        {
            if (!File.Exists(_path)) { return null; }
            var loaded = JsonSerializer.Deserialize<ReportLayoutSettings>(File.ReadAllText(_path), Options);
            if (loaded is null || loaded.StandardChapters is null || loaded.CompleteChapters is null)
            { return null; }
            return loaded with
            {
                CustomChapterTitle = loaded.CustomChapterTitle ?? "",
                CustomChapterBody = loaded.CustomChapterBody ?? "",
            };
        }
        catch { return null; }
    }

    /// <summary>
    /// Creates the parent directory first so a first save works. Unlike Load, IO and serialization
    /// errors reach the caller.
    /// </summary>
    public void Save(ReportLayoutSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(settings, Options));
    }
}
