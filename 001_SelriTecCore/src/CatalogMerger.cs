/*
 * Merges several catalogs into one list with one entry per identity key. The first catalog that
 * lists a key fixes its place in the result, and the item from the last catalog that lists that
 * key is the one kept. Null catalogs and null items are skipped.
 */
namespace SelriTec.Core;

public static class CatalogMerger {
    public static IReadOnlyList<T> Merge<T>(
        IReadOnlyList<IReadOnlyList<T>> orderedCatalogs,
        Func<T, Guid> identity) {

        if (orderedCatalogs is null) throw new ArgumentNullException(nameof(orderedCatalogs));
        if (identity is null) throw new ArgumentNullException(nameof(identity));

        var byIdentity = new Dictionary<Guid, T>();
        var order = new List<Guid>();

        foreach (var catalog in orderedCatalogs) {
            if (catalog is null) continue;
            foreach (var item in catalog) {
                if (item is null) continue;
                var id = identity(item);
                // The key is added to the order list only on first sight, so later duplicates keep
                // the original position. For example, [A1, B1] then [B2, C] gives A1, B2, C.
                if (!byIdentity.ContainsKey(id)) order.Add(id);
                // Overwriting on every sighting is what lets a later catalog replace an earlier
                // entry's content.
                byIdentity[id] = item;
            }
        }

        var result = new List<T>(order.Count);
        foreach (var id in order) result.Add(byIdentity[id]);
        return result;
    }
}
