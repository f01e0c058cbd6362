using TMPro;
using UnityEngine;

namespace Netrunner.Client
{
    /// <summary>
    /// Shown over the board when the match is over: the winning side, or the error that ended it.
    /// </summary>
    public class MatchEndPanel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI mTitleText;
        [SerializeField] private TextMeshProUGUI mMessageText;

        /// <summary>
        /// The reason is shown only when one is given; None leaves the second line empty.
        /// </summary>
        public void ShowWinner(PlayerSide winner, MatchEndReason reason)
        {
            gameObject.SetActive(true);
            mTitleText.text = winner == PlayerSide.Corporation ? "Corp wins" : "Runner wins";
            mMessageText.text = reason == MatchEndReason.None ? "" : reason.ToString();
        }

        public void ShowError(string error)
        {
            gameObject.SetActive(true);
            mTitleText.text = "Match ended with an error";
            mMessageText.text = error;
        }
    }
}
