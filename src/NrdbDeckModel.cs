using System.Collections.Generic;

/// <summary>
/// A published decklist as the public decklist API returns it inside its "data" array; field
/// names match the API's JSON keys.
/// </summary>
public class NrdbDeckModel
{
    public string uuid;
    public string name;
    /// <summary>
    /// Card code to number of copies; the identity is one of the entries.
    /// </summary>
    public Dictionary<string, int> cards = new Dictionary<string, int>();
}
