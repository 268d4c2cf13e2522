using UnityEngine;
using UView;

/// <summary>
/// A full screen view (a location of the ViewController) that answers the phone's back key.
/// </summary>
public abstract class AbstractLocationView : AbstractView
{
    protected virtual void Update()
    {
        if (state == ViewState.Visible && Input.GetKeyDown(KeyCode.Escape))
        {
            OnBack();
        }
    }

    protected abstract void OnBack();
}
