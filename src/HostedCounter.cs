/*
 * Shows one hosted counter: it exposes its advancement frame and generic counter objects and sets
 * the counter's colour and label. Both setters write only when the new value differs from the
 * current one.
 */
using UnityEngine;

public class HostedCounter : MonoBehaviour
{
    public GameObject advancementFrame
    {
        get { return mAdvancementFrame; }
    }
    public GameObject genericCounterObject
    {
        get { return mGenericCounterObject; }
    }
    [SerializeField]
    GameObject mAdvancementFrame;
    [SerializeField]
    GameObject mGenericCounterObject;
    [SerializeField]
    TMPro.TextMeshPro mText;
    public void SetColor(Color counterColor)
    {
        // Reading material on a Renderer gives that renderer its own material instance, so the
        // colour change affects only this counter.
        if (mGenericCounterObject.GetComponent<Renderer>().material.color != counterColor)
        {
            mGenericCounterObject.GetComponent<Renderer>().material.color = counterColor;
        }
    }
    public void SetText(string counterText)
    {
        if (mText.text != counterText)
        {
            mText.text = counterText;
        }
    }
}
