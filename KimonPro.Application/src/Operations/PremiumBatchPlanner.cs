/*
 * Picks the customers for a premium batch and names a folder for each one. SelectTargets keeps the
 * first row for each customer id that has a non-blank display name, and lists every other row as
 * skipped. CustomerFolderName turns one chosen target into a folder name.
 */
using System.IO;

namespace KimonPro.Application.Operations;

/// <summary>One customer selected for a premium batch run.</summary>
public sealed record PremiumBatchTarget(string CustomerId, string DisplayName, string LastReadingTheme);

/// <summary>
/// Data selection for premium batch runs. Each generated folder is keyed by the saved
/// customer identity.
/// </summary>
public static class PremiumBatchPlanner
{
    public static SelectionResult SelectTargets(
        IEnumerable<(string CustomerId, string DisplayName, string LastReadingTheme)> customers,
        IReadOnlyCollection<string>? selectedCustomerIds = null)
    {
        // A null or empty selection means every customer is considered.
        var rows = selectedCustomerIds is { Count: > 0 }
            ? customers.Where(c => selectedCustomerIds.Contains(c.CustomerId))
            : customers;

        var targets = new List<PremiumBatchTarget>();
        var skipped = new List<string>();
        var seenIds = new HashSet<string>(StringComparer.Ordinal);
        foreach (var customer in rows)
        {
            // A row with a blank name never records its id, so a later row with the same id and a
            // real name is still taken.
            if (string.IsNullOrWhiteSpace(customer.DisplayName) || !seenIds.Add(customer.CustomerId))
            {
                // The skipped list shows the id when the name is blank, and the duplicate's name
                // otherwise.
                skipped.Add(string.IsNullOrWhiteSpace(customer.DisplayName) ? customer.CustomerId : customer.DisplayName);
                continue;
            }
            targets.Add(new PremiumBatchTarget(customer.CustomerId, customer.DisplayName.Trim(), customer.LastReadingTheme ?? ""));
        }
        return new SelectionResult(targets, skipped);
    }

    public static string CustomerFolderName(PremiumBatchTarget target)
        => string.Join("_", $"{target.DisplayName}_{target.CustomerId}".Split(Path.GetInvalidFileNameChars()));

    public sealed record SelectionResult(IReadOnlyList<PremiumBatchTarget> Targets, IReadOnlyList<string> SkippedNames);
}
