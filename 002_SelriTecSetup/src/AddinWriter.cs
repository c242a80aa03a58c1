using SelriTec.Core;

// Writes the RevitAddIns manifest for one Revit year. The manifest points at the
// Boot assembly inside a version folder; the `VERSION` token in the template is
// replaced with the folder name of the Boot version that was installed.
namespace SelriTec.Setup;

public static class AddinWriter
{
    // The boot-version placeholder in Template.
    public const string VersionToken = "VERSION";

    // Writes the manifest for one Revit year and returns its path.
    public static string Write(string addinsYearDir, Version bootVersion, DefaultValues names)
    {
        if (string.IsNullOrWhiteSpace(addinsYearDir))
            throw new ArgumentException("Add-ins year dir is empty.", nameof(addinsYearDir));
        ArgumentNullException.ThrowIfNull(bootVersion);
        ArgumentNullException.ThrowIfNull(names);

        var xml = Template.Replace(VersionToken, VersionSelection.ToFolderName(bootVersion), StringComparison.Ordinal);
        var manifestPath = StorePaths.AddinFilePath(addinsYearDir, names.SELRITEC_ADDIN_FILE_NAME_WITH_EXT);

        Directory.CreateDirectory(addinsYearDir);
        File.WriteAllText(manifestPath, xml);

        return manifestPath;
    }

    public static readonly string Template =
        "<RevitAddIns>\n" +
        "    <AddIn Type=\"Application\">\n" +
        "        <Name>SelriTec</Name>\n" +
        "        <Assembly>SelriTec/SelriTec.Boot/VERSION/SelriTec.Boot.dll</Assembly>\n" +
        "        <FullClassName>SelriTec.Boot.ExternalApplication</FullClassName>\n" +
        "        <AddInId>9C1B94BE-3705-4BF0-A3DD-78AB8787CED0</AddInId>\n" +
        "        <VendorId>SelriTec</VendorId>\n" +
        "        <VendorDescription>SelriTec</VendorDescription>\n" +
        "    </AddIn>\n" +
        "</RevitAddIns>";
}
