/*
 * Maps the installed version and the newest catalog version to an install state. An installed
 * version equal to or above the catalog one counts as latest.
 */
namespace SelriTec.Core;

public static class InstallStateDecider {
    public static InstallState Decide(Version? installedVersion, Version? latestRemoteVersion) {
        // A missing installed version is checked first, so it wins even when the remote version is
        // also null.
        if (installedVersion is null) return InstallState.NotInstalled;
        if (latestRemoteVersion is null) return InstallState.InstalledGoneFromCatalog;
        return installedVersion >= latestRemoteVersion
            ? InstallState.InstalledLatest
            : InstallState.UpdateAvailable;
    }
}
