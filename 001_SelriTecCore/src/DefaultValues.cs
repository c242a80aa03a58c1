/*
 * Holds the default catalog URIs and the folder and file names of the install layout. The names
 * are public instance fields with initializers, and the constructor sets the two URI properties,
 * which have no setter.
 */
using System;

namespace SelriTec.Core;

public class DefaultValues {
    public Uri DEFAULT_PLUGIN_REPO_PATH { get; }
    public Uri DEFAULT_SELRITEC_REPO_PATH { get; }
    public string SELRITEC_DIR_NAME = "SelriTec";
    public string SELRITEC_ADDIN_FILE_NAME_WITH_EXT = "SelriTec.addin";
    public string SELRITEC_BOOT_DIR_NAME = "SelriTec.Boot";
    public string SELRITEC_BOOT_DLL_NAME_WITH_EXT = "SelriTec.Boot.dll";
    public string SELRITEC_APP_DIR_NAME = "SelriTec.App";
    public string SELRITEC_STORE_DIR_NAME = "SelriTecStore";
    public string SELRITEC_LOCAL_STORE_JSON_NAME_WITH_EXT = "SelriTecLocalStore.json";

    public DefaultValues() {
        DEFAULT_PLUGIN_REPO_PATH = new Uri("https://plugins.example/PluginRepoStore.json");
        DEFAULT_SELRITEC_REPO_PATH = new Uri("https://plugins.example/SelriTecStore.json");
    }
}
