/*
 * Turns a button on or off as a whole: interactable state, glow images, and either a faded or a
 * hidden icon.
 */
using UnityEngine;
using UnityEngine.UI;

[ RequireComponent( typeof( Button ) ) ]
public sealed class DisableButton : MonoBehaviour
{
	[ SerializeField ] private bool		_fadeButton = false;
	[ SerializeField ] private Image	_imageIcon	= null;
	[ SerializeField ] private Image[]	_imageGlows	= null;

	private Button	_button	= null;
	private bool	_enabled = true;


	public bool IsButtonEnabled
	{
		set
		{
			// Fetched on first set, since nothing else caches it.
			if( _button == null )
			{
				_button = GetComponent<Button>();
			}

			_enabled = value;
			_button.interactable = _enabled;

			for( int i = 0, len = _imageGlows.Length; i < len; ++i )
			{
				_imageGlows[ i ].enabled = _enabled;
			}

			// With fading, the icon stays visible at alpha 0.4 when disabled; otherwise it is
			// hidden outright.
			if( _fadeButton )
			{
				var	color	= _imageIcon.color;
				_imageIcon.color = new Color(
					color.r, color.g, color.b,
					_enabled ? 1.0f : 0.4f
				);
			}
			else
			{
				_imageIcon.enabled = _enabled;	
			}
		}

		// Returns the last value set, or true before any set, without touching the button.
		get
		{
			return _enabled;
		}
	}
}
