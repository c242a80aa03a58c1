using SelriTec.Core;
using Newtonsoft.Json;

namespace SelriTec.Setup;

// Writes the local store for one Revit year: the default store from
// LocalStore.GetDefault in the given language (English by default), so the
// panel works out of the box with no further steps.
public static class LocalStoreInitializer
{
    private static readonly JsonSerializerSettings JsonSettings = new() { Formatting = Formatting.Indented };

    // Writes the store under the year's local root and returns its path.
    public static string Write(string panelRoot, int revitYear, DefaultValues names, string language = "En")
    {
        if (string.IsNullOrWhiteSpace(panelRoot))
            throw new ArgumentException("Panel root is empty.", nameof(panelRoot));
        ArgumentNullException.ThrowIfNull(names);
        if (string.IsNullOrWhiteSpace(language))
            throw new ArgumentException("Language is empty.", nameof(language));

        var store = LocalStore.GetDefault(names, language);
        var storePath = StorePaths.LocalStoreFilePath(panelRoot, revitYear,
            names.SELRITEC_STORE_DIR_NAME, names.SELRITEC_LOCAL_STORE_JSON_NAME_WITH_EXT);

        Directory.CreateDirectory(Path.GetDirectoryName(storePath)!);
        File.WriteAllText(storePath, JsonConvert.SerializeObject(store, JsonSettings));

        return storePath;
    }
}
