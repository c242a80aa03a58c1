using System.Globalization;

namespace SelriTec.Core;

/// <summary>
/// Path derivation for the two panel-side layouts the add-in reads and writes. Functions, not configuration:
/// the directory names are fixed and have no per-machine override.
/// Every result is built with <see cref="Path.Combine(string, string)"/>, so callers can compare a returned path
/// against one built the same way (<c>Path.GetFullPath</c> both sides) on any platform.
/// </summary>
public static class StorePaths
{
    /// <summary>
    /// <c>&lt;panel-root&gt;/&lt;revit-year&gt;/&lt;dll-name-without-ext&gt;/</c> — a plugin's own version store:
    /// one version-named subfolder per installed build, per-plugin, not panel-wide.
    /// </summary>
    public static string ComponentVersionsDir(string panelRoot, int revitYear, string componentDirName)
    {
        RequirePanelArgs(panelRoot, revitYear, componentDirName);
        return Path.Combine(panelRoot, revitYear.ToString(CultureInfo.InvariantCulture), componentDirName);
    }

    /// <summary>
    /// One installed build's folder — <see cref="ComponentVersionsDir"/> plus the version-named subfolder.
    /// </summary>
    public static string ComponentVersionDir(string panelRoot, int revitYear, string componentDirName, Version version)
    {
        if (version is null)
        {
            throw new ArgumentNullException(nameof(version));
        }
        return Path.Combine(ComponentVersionsDir(panelRoot, revitYear, componentDirName), VersionSelection.ToFolderName(version));
    }

    /// <summary>
    /// <c>&lt;panel-root&gt;/&lt;revit-year&gt;/&lt;store-dir-name&gt;/&lt;file-name&gt;</c> — a panel-side data file
    /// (the plugin catalog/store files): same per-plugin folder as <see cref="ComponentVersionsDir"/>, the file is a
    /// sibling of the version folders, not a subfolder.
    /// </summary>
    public static string LocalStoreFilePath(string panelRoot, int revitYear, string storeDirName, string fileName)
    {
        RequirePanelArgs(panelRoot, revitYear, storeDirName);
        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException("Store file name must not be empty.", nameof(fileName));
        }
        return Path.Combine(ComponentVersionsDir(panelRoot, revitYear, storeDirName), fileName);
    }

    /// <summary>
    /// <c>&lt;addins-year-dir&gt;/&lt;panel-dir-name&gt;/&lt;boot-dir-name&gt;</c> — the panel-owned Bootstrap folder,
    /// not a per-plugin subfolder of the panel.
    /// </summary>
    public static string BootVersionsDir(string addinsYearDir, string panelDirName, string bootDirName)
    {
        if (string.IsNullOrWhiteSpace(addinsYearDir))
        {
            throw new ArgumentException("Add-ins year dir must not be empty.", nameof(addinsYearDir));
        }
        if (string.IsNullOrWhiteSpace(panelDirName))
        {
            throw new ArgumentException("Panel dir name must not be empty.", nameof(panelDirName));
        }
        if (string.IsNullOrWhiteSpace(bootDirName))
        {
            throw new ArgumentException("Boot dir name must not be empty.", nameof(bootDirName));
        }
        return Path.Combine(addinsYearDir, panelDirName, bootDirName);
    }

    /// <summary>
    /// <c>&lt;addins-year-dir&gt;/&lt;addin-file-name&gt;</c> — the .addin manifest: flat in the year's
    /// add-ins folder, never inside the panel root.
    /// </summary>
    public static string AddinFilePath(string addinsYearDir, string addinFileName)
    {
        if (string.IsNullOrWhiteSpace(addinsYearDir))
        {
            throw new ArgumentException("Add-ins year dir must not be empty.", nameof(addinsYearDir));
        }
        if (string.IsNullOrWhiteSpace(addinFileName))
        {
            throw new ArgumentException("Add-in file name must not be empty.", nameof(addinFileName));
        }
        return Path.Combine(addinsYearDir, addinFileName);
    }

    private static void RequirePanelArgs(string panelRoot, int revitYear, string dirName)
    {
        if (string.IsNullOrWhiteSpace(panelRoot))
        {
            throw new ArgumentException("Panel root must not be empty.", nameof(panelRoot));
        }
        if (revitYear <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(revitYear), revitYear, "Revit year must be positive.");
        }
        if (string.IsNullOrWhiteSpace(dirName))
        {
            throw new ArgumentException("Directory name must not be empty.", nameof(dirName));
        }
    }
}
