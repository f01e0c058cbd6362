using UnityEngine;
using UnityEngine.UI;
using TMPro;

/* Data about how automatic passing should work.

Corp Start of Turn: If you rez a card at SOT, wait at SOT so you surprise them with it. Alt is auto-pass
    any time the corp gets the priority in an active SOT

Corp Rez on approaching ICE: Rez the approached ICE on approaching it.

Corp Rez anything when approaching a server (before access): If you rez an unrezzed card, wait before Access.
*/

namespace Netrunner.Client {
/// <summary>
/// Full control makes the Calculate methods return Bluff, and GetAutoResponse itself returns null
/// in that mode.
/// </summary>
public class AutoPassSettings {
    public bool FullControlAlways;
    public bool FullControlUntilNextPAWOrActionWindow;
    public bool IsInFullControlMode() {
        return FullControlAlways || FullControlUntilNextPAWOrActionWindow;
    }

    public StopType StopToRezIceWhenApproaching = StopType.Bluff;
    public StopType StopToRezServerCardWhenApproaching = StopType.Always;
    public StopType CalculateStopToRezIceWhenApproaching() {
        return IsInFullControlMode() ? StopType.Bluff : StopToRezIceWhenApproaching;
    }
    public StopType CalculateStopToRezServerCardWhenApproachingIce() {
        return IsInFullControlMode() ? StopType.Bluff : StopToRezServerCardWhenApproaching;
    }


    public StopType StopToRezAtStartOfTurn = StopType.Bluff;
    public StopType CalculateStopToRezAtStartOfTurn() {
        return IsInFullControlMode() ? StopType.Bluff : StopToRezAtStartOfTurn;
    }

    /// <summary>
    /// Unlike the other stops, access defaults to IfPossible; the server-card stop defaults to
    /// Always.
    /// </summary>
    public StopType StopToRezBeforeAccess = StopType.IfPossible;
    public StopType CalculateStopToRezBeforeAccess() {
        return IsInFullControlMode() ? StopType.Bluff : StopToRezBeforeAccess;
    }

    public bool PromptForInstallTrashWhenNotRequired = false;
    public bool AutoselectCreditSpending = true;
}

}
