using System.Globalization;

// Auto-detection of the supported Revit years. The presence check is the year's
// own Add-ins directory: if it exists, that year is installed for the user.
//
// Detection is read-only: it never creates a directory.
namespace SelriTec.Setup;

public static class RevitDetector
{
    public const int FirstSupportedYear = 2021;
    public const int LastSupportedYear = 2027;

    // The window exists so a test can scope the scan to its own temp profile root;
    // production callers always take the FirstSupported..LastSupported default.
    public static IReadOnlyList<int> Detect(string appDataRoot, int firstYear = FirstSupportedYear, int lastYear = LastSupportedYear)
    {
        if (string.IsNullOrWhiteSpace(appDataRoot))
            throw new ArgumentException("Profile root is empty.", nameof(appDataRoot));
        if (firstYear > lastYear)
            throw new ArgumentException($"Empty year window: {firstYear}-{lastYear}.");

        var detected = new List<int>();
        for (var year = firstYear; year <= lastYear; year++)
            if (Directory.Exists(AddinsYearDir(appDataRoot, year))) detected.Add(year);

        return detected;
    }

    // %APPDATA%\Autodesk\Revit\Addins\<year>, the discovery walk's root for one year.
    public static string AddinsYearDir(string appDataRoot, int revitYear)
        => Path.Combine(appDataRoot, "Autodesk", "Revit", "Addins", revitYear.ToString(CultureInfo.InvariantCulture));
}
