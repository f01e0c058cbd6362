/// <summary>
/// Pairs a card instance id with the server id it previews.
/// </summary>
public class ClientSideCardPreview
{
    public int CardId;
    public int ServerId;
}
