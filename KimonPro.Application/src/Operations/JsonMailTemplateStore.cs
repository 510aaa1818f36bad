/*
 * Keeps the mail template set in one indented JSON file. Load falls back to the default set when
 * the file is missing; a file that cannot be read is reported rather than replaced, so a later save
 * never overwrites templates the user wrote. Save writes through a temporary file.
 */
using System.Text.Json;

namespace KimonPro.Application.Operations;

/// <summary>JSON で永続化する <see cref="IMailTemplateStore"/>。</summary>
public sealed class JsonMailTemplateStore : IMailTemplateStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;

    public JsonMailTemplateStore(string path) => _path = path;

    public MailTemplateSet Load()
    {
        if (!File.Exists(_path)) { return MailTemplateSet.Default; }
        try
        {
            var loaded = JsonSerializer.Deserialize<MailTemplateSet>(File.ReadAllText(_path), Options);
            if (loaded is null) { return MailTemplateSet.Default; }
            // An absent field keeps its default text, so an older file still yields a full set.
            return new MailTemplateSet(
                loaded.Greeting ?? MailTemplateSet.Default.Greeting,
                loaded.Closing ?? MailTemplateSet.Default.Closing,
                loaded.Disclaimer ?? MailTemplateSet.Default.Disclaimer);
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            throw new InvalidDataException("定型文ファイルを読み込めません: " + _path, exception);
        }
    }

    public void Save(MailTemplateSet templates)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        var temporary = _path + ".tmp";
        File.WriteAllText(temporary, JsonSerializer.Serialize(templates, Options));
        File.Move(temporary, _path, overwrite: true);
    }
}
