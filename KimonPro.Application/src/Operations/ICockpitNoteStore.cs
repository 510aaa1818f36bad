/*
 * Describes a per-customer note store: load all entries, append or update one entry, delete one by
 * its entry id, or delete them all.
 */
namespace KimonPro.Application.Operations;

public interface ICockpitNoteStore
{
    IReadOnlyList<CockpitNoteEntry> Load(string customerId);
    void Append(string customerId, CockpitNoteEntry entry);
    void Update(string customerId, CockpitNoteEntry entry);
    void Delete(string customerId, string entryId);
    void DeleteAll(string customerId);
}
