using Netrunner.Protocol;

namespace Netrunner.Client {

/// <summary>
/// What AutoPass decides from: the player's settings, the last state received and the request.
/// </summary>
public class AutoPassRequest {
    public AutoPassSettings Settings;
    public ClientGameState LastGameStateRecieved;
    public DecisionRequest Request;

    public AutoPassRequest(AutoPassSettings settings, ClientGameState lastGameStateRecieved, DecisionRequest request) {
        Settings = settings;
        LastGameStateRecieved = lastGameStateRecieved;
        Request = request;
    }
}

}
