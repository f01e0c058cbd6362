/*
 * Highlights one step of a run on a ladder of eight images. SetHighlight first resets every image
 * to white and then paints the image for the chosen HighlightType green, so at most one step is
 * lit at a time. Passing HighlightType.None leaves all eight white, which is how a caller clears
 * the ladder.
 */
using UnityEngine;
using UnityEngine.UI;

public class RunLadder : MonoBehaviour
{
    public Image ApproachImage;
    public Image EncounterImage;
    public Image SubroutinesImage;
    public Image Window1Image;
    public Image JackOutImage;
    public Image MoveImage;
    public Image Window2Image;
    public Image BreachImage;

    /// <summary>
    /// There is one value per ladder image, plus None. The switch in SetHighlight maps each value
    /// other than None to exactly one image field.
    /// </summary>
    public enum HighlightType
    {
        None,
        Approach,
        Encounter,
        Subroutines,
        Window1,
        JackOut,
        Move,
        Window2,
        Breach
    }

    public void SetHighlight(HighlightType type)
    {
        // All images are reset before the switch, so the previously highlighted step does not stay
        // green when the step changes.
        ApproachImage.color = Color.white;
        EncounterImage.color = Color.white;
        SubroutinesImage.color = Color.white;
        Window1Image.color = Color.white;
        JackOutImage.color = Color.white;
        MoveImage.color = Color.white;
        Window2Image.color = Color.white;
        BreachImage.color = Color.white;
        switch (type)
        {
            case HighlightType.Approach:
                ApproachImage.color = Color.green;
                break;
            case HighlightType.Encounter:
                EncounterImage.color = Color.green;
                break;
            case HighlightType.Subroutines:
                SubroutinesImage.color = Color.green;
                break;
            case HighlightType.Window1:
                Window1Image.color = Color.green;
                break;
            case HighlightType.JackOut:
                JackOutImage.color = Color.green;
                break;
            case HighlightType.Move:
                MoveImage.color = Color.green;
                break;
            case HighlightType.Window2:
                Window2Image.color = Color.green;
                break;
            case HighlightType.Breach:
                BreachImage.color = Color.green;
                break;
        }
    }
}
