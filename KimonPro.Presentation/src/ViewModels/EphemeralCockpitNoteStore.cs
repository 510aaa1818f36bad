/*
 * Keeps each customer's note entries in memory only, keyed by customer id, for as long as this
 * store instance lives. A customer's list is created on the first Append, and later calls find
 * notes by EntryId.
 */
using KimonPro.Application.Operations;

namespace KimonPro.Presentation.ViewModels;

/// <summary>
/// 永続化しない一時NoteStore。
/// セッション内メモリのみ保持し、プロセス終了で破棄される（永続ファイルには一切書かない）。
/// </summary>
public sealed class EphemeralCockpitNoteStore : ICockpitNoteStore
{
    private readonly Dictionary<string, List<CockpitNoteEntry>> _map = new();

    /// <summary>
    /// Returns a copy made with ToList, so editing the returned list leaves the stored notes
    /// unchanged. An unknown customer gets an empty list.
    /// </summary>
    public IReadOnlyList<CockpitNoteEntry> Load(string customerId)
        => _map.TryGetValue(customerId, out var list) ? list.ToList() : new List<CockpitNoteEntry>();

    public void Append(string customerId, CockpitNoteEntry entry)
    {
        if (!_map.TryGetValue(customerId, out var list)) _map[customerId] = list = new List<CockpitNoteEntry>();
        list.Add(entry);
    }

    public void Update(string customerId, CockpitNoteEntry entry)
    {
        if (!_map.TryGetValue(customerId, out var list)) throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。");
        // Append does not check ids, so a list can hold the same EntryId twice. Only the first
        // match is replaced here.
        var i = list.FindIndex(x => x.EntryId == entry.EntryId);
        if (i < 0) throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。");
        list[i] = entry;
    }

    public void Delete(string customerId, string entryId)
    {
        if (_map.TryGetValue(customerId, out var list)) list.RemoveAll(x => x.EntryId == entryId);
    }

    /// <summary>
    /// Removes the customer's whole list. An unknown customer is a no-op.
    /// </summary>
    public void DeleteAll(string customerId) => _map.Remove(customerId);
}
