namespace SelriTec.Core;

/// <summary>
/// Declares an empty class that has only a parameterless constructor and no other members.
/// </summary>
public class RepoDataCache {

    public RepoDataCache() { }

}
