namespace SelriTec.Core;

/// <summary>How a plugin's installed version relates to the newest build the repos offer.</summary>
public enum InstallState
{
    /// <summary>Offered by a repo, nothing installed yet.</summary>
    NotInstalled,

    /// <summary>Installed, and equal to the newest build in any repo.</summary>
    InstalledLatest,

    /// <summary>Installed, and a newer build exists upstream.</summary>
    UpdateAvailable,

    /// <summary>Installed, but no repo lists its GUID any more.</summary>
    InstalledGoneFromCatalog
}

/// <summary>Result of a mechanical update decision. The no-change case lives here rather than
/// in shell-local enums because the Panel Authority and every shell must agree on it.</summary>
public enum PanelUpdateResult
{
    /// <summary>The underlying operation succeeded (download, extract, metadata write).</summary>
    Updated,

    /// <summary>The remote snapshot equals the local one; nothing was touched.</summary>
    UpToDate,

    /// <summary>The catalog entry has no artifact for the current Revit year.</summary>
    NoBuildForThisYear,

    /// <summary>The snapshot version folder could not be published; the active version (if any) is untouched.</summary>
    DownloadFailed
}
