using System.Collections.Generic;

namespace SelriTec.Core;

/// <summary>
/// Holds the list of App version entries. The constructor stores the list as given.
/// </summary>
public class SelriTecAppRepo {

    public List<SelriTecAppVersionRepo> Versions { get; set; }

    public SelriTecAppRepo(List<SelriTecAppVersionRepo> versions) {
        Versions = versions;
    }

}
