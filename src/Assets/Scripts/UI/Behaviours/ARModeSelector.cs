/*
 * Lets the user pick one of three AR modes, numbered 0, 1 and 2, and highlights the matching
 * image. On start it reads the current mode from ApplicationController and shows its image at
 * once. Each button then stores the new mode and cross-fades the images. It also passes the mode
 * to an ARFeed if one is found in the scene, and plays the click sound from the audio reference.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public sealed class ARModeSelector : MonoBehaviour
{
	[ SerializeField ] private Button	_buttonSpace		= null;
	[ SerializeField ] private Button	_buttonAuto			= null;
	[ SerializeField ] private Button	_buttonReality		= null;
	[ SerializeField ] private Image	_animationSpace		= null;
	[ SerializeField ] private Image	_animationAuto		= null;
	[ SerializeField ] private Image	_animationReality	= null;
	[ SerializeField ] private AudioLibraryReference	_audio	= null;

	[ Header( "Tweens" ) ]

	[ SerializeField ] private DOTweenVO		_tweenARModeIn		= new DOTweenVO( 0.25f, 0.0f, Ease.InQuad );
	[ SerializeField ] private DOTweenVO		_tweenARModeOut		= new DOTweenVO( 0.25f, 0.0f, Ease.OutQuad );

	/// <summary>
	/// The image currently at full alpha; SetActive fades it out when another mode is chosen.
	/// </summary>
	private Image	_active		= null;


	private void Start()
	{
		int	arMode	= Singleton<ApplicationController>.Instance.ARMode;

		// All three images start transparent, so only the one forced visible below shows.
		_animationSpace.color 		= new Color( 1.0f, 1.0f, 1.0f, 0.0f );
		_animationAuto.color 		= new Color( 1.0f, 1.0f, 1.0f, 0.0f );
		_animationReality.color 	= new Color( 1.0f, 1.0f, 1.0f, 0.0f );

		SetActive( GetImageForMode( arMode ), true );

		_buttonSpace.onClick.AddListener( HandleSpacePressed );
		_buttonAuto.onClick.AddListener( HandleAutoPressed );
		_buttonReality.onClick.AddListener( HandleRealityPressed );
	}


	/// <summary>
	/// With force the swap is instant, as at start. Otherwise the old image fades to zero with the
	/// _tweenARModeIn timing, and the new one is reset to zero and fades to one with the
	/// _tweenARModeOut timing. DOKill stops any fade still running, so repeated taps don't stack
	/// tweens.
	/// </summary>
	private void SetActive( Image image, bool force = false )
	{
		if( force )
		{
			if( _active != null )
			{
				_active.color 			= new Color( 1.0f, 1.0f, 1.0f, 0.0f );
			}

			_active 					= image;
			_active.color 				= new Color( 1.0f, 1.0f, 1.0f, 1.0f );
		}

		else
		{
			if( _active != null )
			{
				_active.DOKill();
				_active.DOFade( 0.0f, _tweenARModeIn.time ).SetEase( _tweenARModeIn.ease ).SetDelay( _tweenARModeIn.delay );
			}

			_active 					= image;
			_active.color 				= new Color( 1.0f, 1.0f, 1.0f, 0.0f );
			_active.DOKill();
			_active.DOFade( 1.0f, _tweenARModeOut.time ).SetEase( _tweenARModeOut.ease ).SetDelay( _tweenARModeOut.delay );
		}
	}


	private Image	GetImageForMode( int mode )
	{
		switch( mode )
		{
			case 0:		return _animationSpace;
			case 1:		return _animationAuto;
			case 2:		return _animationReality;
		}

		// Any mode outside 0 to 2 falls back to the space image.
		return _animationSpace;
	}


	private void HandleSpacePressed()
	{
		Singleton<ApplicationController>.Instance.SetARMode( 0 );
		SetActive( GetImageForMode( 0 ) );
		FindObjectOfType<ARFeed>()?.SetARBackgroundMode( 0 );
		Singleton<SoundController>.Instance.PlayUISound( _audio.GetClip() );
	}


	private void HandleAutoPressed()
	{
		Singleton<ApplicationController>.Instance.SetARMode( 1 );
		SetActive( GetImageForMode( 1 ) );
		FindObjectOfType<ARFeed>()?.SetARBackgroundMode( 1 );
		Singleton<SoundController>.Instance.PlayUISound( _audio.GetClip() );
	}


	private void HandleRealityPressed()
	{
		Singleton<ApplicationController>.Instance.SetARMode( 2 );
		SetActive( GetImageForMode( 2 ) );
		FindObjectOfType<ARFeed>()?.SetARBackgroundMode( 2 );
		Singleton<SoundController>.Instance.PlayUISound( _audio.GetClip() );
	}
}
