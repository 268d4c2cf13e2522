/*
 * Turns a Button into an on/off switch. Each click flips the state, shows exactly one of the two
 * images and then fires onChanged. Setting IsOn from code updates the images but does not raise
 * onChanged. Awake matches the images to the serialized starting state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Button))]
public sealed class ToggleButton : MonoBehaviour
{
    public UnityEvent onChanged;

    [SerializeField]
    private bool _isOn;

    [SerializeField]
    private Image _imageOn;

    [SerializeField]
    private Image _imageOff;

    private Button _button;

    public bool IsOn
    {
        get { return _isOn; }
        set
        {
            _isOn = value;
            UpdateDisplay();
        }
    }

    private void Awake()
    {
        _button = GetComponent<Button>();
        _button.onClick.AddListener(HandleButtonPressed);

        UpdateDisplay();
    }

    private void HandleButtonPressed()
    {
        IsOn = !IsOn;

        if(onChanged != null)
        {
            onChanged.Invoke();
        }
    }

    private void UpdateDisplay()
    {
        _imageOn.enabled = _isOn;
        _imageOff.enabled = !_isOn;
    }
}
