using System.Collections.Generic;

namespace SelriTec.Core;

/// <summary>
/// Holds the list of Boot version entries. The constructor stores the list as given.
/// </summary>
public class SelriTecBootRepo {

    public List<SelriTecBootVersionRepo> Versions { get; set; }

    public SelriTecBootRepo(List<SelriTecBootVersionRepo> versions) {
        Versions = versions;
    }

}
