namespace SelriTec.Core;

public static class Distribution {
    /// <summary>File name for the plugin catalog.</summary>
    public const string PluginCatalogFileName = "PluginRepoStore.json";

    /// <summary>File name for the panel/self catalog.</summary>
    public const string PanelCatalogFileName = "SelriTecStore.json";

    /// <summary>
    /// Relative path under the catalog base where the panel installer is published
    /// (`installer/SelriTec-Setup.exe` next to the JSON files).
    /// </summary>
    public const string SetupRelativePath = "installer/SelriTec-Setup.exe";

    /// <summary>
    /// Stable GUID for the default plugin repo. Hardcoded so the runtime store can
    /// rehydrate to the same identity even if the user wipes their LocalStore.json.
    /// </summary>
    public static readonly Guid DefaultPluginRepoGuid = new("299451c4-f703-454b-8abc-76979e0fbd44");

    /// <summary>Stable GUID for the panel/self catalog repo.</summary>
    public static readonly Guid DefaultPanelRepoGuid = new("cc57d6d3-5ea6-462b-9f9f-ff20f2e86083");

    /// <summary>Display name for the default plugin repo entry.</summary>
    public const string DefaultPluginRepoName = "Main plugin repo";

    /// <summary>Display name for the panel/self catalog repo entry.</summary>
    public const string DefaultPanelRepoName = "Main SelriTec repo";
}
