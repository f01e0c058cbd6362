/*
 * Displays a prompt by copying caller text into the serialized label and tinting the serialized
 * background image.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PromptPanel : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI mText;

    [SerializeField]
    private Image mBackground;
    
    public void SetTitleText(string text)
    {
        mText.text = text;
    }

    public void SetFrameColor(Color color)
    {
        mBackground.color = color;
    }
}
