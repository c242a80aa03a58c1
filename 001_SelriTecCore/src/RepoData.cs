namespace SelriTec.Core;

/// <summary>
/// Identifies a catalog source by GUID, display name and URI. The constructor stores all three
/// unchanged.
/// </summary>
public class RepoData {
    public Guid Guid { get; set; }
    public string Name { get; set; }
    public Uri Path { get; set; }

    public RepoData(Guid guid, string name, Uri path) {
        Guid = guid;
        Name = name;
        Path = path;
    }
}
