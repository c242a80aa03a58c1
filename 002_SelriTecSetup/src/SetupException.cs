namespace SelriTec.Setup;

// A setup step that cannot go on: an unreachable or malformed catalog, a
// year without a build, a download that failed.
public sealed class SetupException : Exception
{
    public SetupException(string message) : base(message) { }

    public SetupException(string message, Exception innerException) : base(message, innerException) { }
}
