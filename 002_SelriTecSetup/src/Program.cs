/*
 * Reads --app-data and --domain, fetches the catalog once, hands SetupRunner a delegate that
 * returns it, and turns the result into an exit code. The code is 2 when no Revit year is detected
 * and 1 on a fatal error or when no year completes. It is 0 when at least one year installs, even
 * if other years printed errors.
 */
using System.Net.Http;
using SelriTec.Core;

// SelriTec.Setup.exe, the headless entry point. The catalog is fetched from the
// network, never bundled into the exe, because a compiled-in copy could only be
// as new as the installer.
namespace SelriTec.Setup;

internal static class Program
{
    public static async Task<int> Main(string[] args)
    {
        var appDataRoot = GetArg(args, "--app-data") ?? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var domain = GetArg(args, "--domain") ?? "panel-catalog.example";

        if (string.IsNullOrWhiteSpace(appDataRoot))
            return Fatal("Profile root is empty.");

        try
        {
            using var client = new HttpClient();
            var catalogUri = new Uri($"https://{domain.Trim().TrimEnd('/')}/{Distribution.PanelCatalogFileName}");
            // The catalog is fetched before the runner detects any year, so a network failure
            // exits with 1 even for a user without Revit.
            var catalog = await PanelCatalogClient.FetchAsync(client, catalogUri);
            // The same HttpClient serves both the catalog request and every component download.
            var runner = new SetupRunner(new HttpFileDownloader(client), () => Task.FromResult(catalog));
            var result = await runner.RunAsync(appDataRoot, Log);

            if (result.Outcome == SetupRunner.Outcome.NothingToDo)
            {
                Log("No supported Revit found for this user: nothing to install.");
                return 2;
            }
            foreach (var error in result.Errors) await ErrAsync($"[ERROR] {error}");
            // Reached when every detected year failed and its error has already been printed.
            if (result.YearsDone.Count == 0) return Fatal("Setup completed no Revit year.");

            Log($"SelriTec installed for Revit: {string.Join(", ", result.YearsDone)}.");
            Log("Start Revit: the panel opens with no further steps.");
            return 0;
        }
        catch (Exception ex) when (ex is SetupException or ArgumentException or HttpRequestException or TaskCanceledException or IOException)
        {
            return Fatal(ex.Message);
        }
    }

    private static void Log(string message) => Console.WriteLine(message);

    private static Task ErrAsync(string message) => Console.Error.WriteLineAsync(message);

    private static int Fatal(string message)
    {
        Console.Error.WriteLine($"[FATAL] {message}");

        return 1;
    }

    private static string? GetArg(string[] args, string flag)
    {
        var index = Array.IndexOf(args, flag);

        // A missing flag, or a flag that is the last argument, yields null and so the default.
        // Only the first occurrence of a flag is read.
        return index >= 0 && index < args.Length - 1 ? args[index + 1] : null;
    }
}
