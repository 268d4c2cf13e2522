/*
 * Displays a captured texture at full size over its parent. It hides the texture by shrinking and
 * fading it, then switches the image off when the fade ends. Show caches the components on first
 * use; Hide and HideCancel expect that to have happened.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public sealed class ComponentCameraPreview : MonoBehaviour
{
	private CanvasGroup _group		= null;
	private RawImage	_image		= null;
	private RectTransform	_transform	= null;
	private RectTransform	_parentTransform	= null;


	public void Init()
	{
		_group		= GetComponent<CanvasGroup>();
		_image		= GetComponent<RawImage>();
		_transform	= GetComponent<RectTransform>();
		_parentTransform = _transform.parent.GetComponent<RectTransform>();
	}


	public void	Show( Texture2D texture )
	{
		if( _transform == null )
		{
			Init();
		}

		// Killing tweens here stops a pending hide from switching the image off after it has been
		// shown again.
		_transform.DOKill();
		_group.DOKill();
		_image.texture 		= texture;
		_image.gameObject.SetActive( true );

		_group.alpha		= 1.0f;
		_transform.sizeDelta = new Vector2( _parentTransform.rect.width, _parentTransform.rect.height );
	}


	public void	Hide()
	{
		// Shrinks to a fifth of the current size, while the group starts fading after a 0.5 second
		// delay.
		Vector2	delta	= _transform.sizeDelta * 0.2f;

		_transform.DOKill();
		_transform.DOSizeDelta( delta, 0.4f ).SetEase( Ease.InOutQuad );

		_group.DOFade( 0.0f, 0.25f ).SetEase( Ease.InQuad ).SetDelay( 0.5f ).OnComplete( OnHideComplete );
	}


	public void	HideCancel()
	{
		_group.DOFade( 0.0f, 0.2f ).SetEase( Ease.InQuad ).SetDelay( 0.5f ).OnComplete( OnHideComplete );
	}


	private void OnHideComplete()
	{
		_image.gameObject.SetActive( false );
	}
}
