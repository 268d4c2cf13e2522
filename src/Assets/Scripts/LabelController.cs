/*
 * Shows entry index modulo text.Length on a UI Text and hides it for negative indexes. fontSize is
 * indexed the same way, so it needs at least text.Length entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabelController : MonoBehaviour
{
    public Text labelText;

    public string[] text;
    public int[] fontSize;   

    public void setActiveText(int index)
    {
        if(index < 0)
        {
            labelText.enabled = false;
            return;
        }

        labelText.enabled = true;
        labelText.fontSize = fontSize[index % text.Length];
        labelText.text = text[index % text.Length];
    }
}
