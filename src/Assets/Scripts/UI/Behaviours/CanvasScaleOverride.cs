/*
 * Caps the canvas scale factor at 3 on screens taller than 8 inches, after CanvasScaler's own
 * scaling has run.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasScaleOverride : CanvasScaler
{
	private const float kRealHeightLimit = 8.0f;
	private const float kScaleLimit		= 3.0f;

	private Canvas	_canvas	= null;


	protected override void OnEnable()
	{
		base.OnEnable();

		_canvas	= GetComponent<Canvas>();
	}


	protected override void Handle()
	{
		base.Handle();

		if( _canvas == null )
		{
			return;
		}

		// Pixels divided by dots per inch gives inches; 2732 px at 264 dpi is about 10.3, over the
		// limit.
		float	realHeight	= Screen.height / Screen.dpi;

		if( realHeight > kRealHeightLimit && _canvas.scaleFactor > kScaleLimit )
		{
			SetScaleFactor( kScaleLimit );
		}
	}
}
