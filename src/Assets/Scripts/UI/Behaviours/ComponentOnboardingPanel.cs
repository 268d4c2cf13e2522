/*
 * Displays one onboarding stage: icon and line sprites at native size, localised instruction text,
 * and optional yes/no buttons. Show and Hide play the icon's show and hide animations. The
 * _showing flag makes each a no-op when the panel is already in that state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Localisation;

public class ComponentOnboardingPanel : MonoBehaviour, IDataScrollDisplay<OnboardingStage>
{
	[ SerializeField ] private TextMeshProUGUI	_textInstruction	= null;
	[ SerializeField ] private Image		_imageIcon			= null;
	[ SerializeField ] private Image		_imageLines			= null;
	[ SerializeField ] private ViewAnimationController	_iconAnimation	= null;
	[ SerializeField ] private GameObject	_buttonContainer	= null;
	[ SerializeField ] private Button		_buttonYes			= null;
	[ SerializeField ] private Button		_buttonNo			= null;

	/// <summary>
	/// Starts false, so the first Show plays; Setup does not change it.
	/// </summary>
	private bool	_showing	= false;


	public int		index { get; private set; }
	public Button	buttonYes { get { return _buttonYes; } }
	public Button	buttonNo { get { return _buttonNo; } }
	public ViewAnimationController	iconAnimation { get { return _iconAnimation; } }


	public void	Setup( int index, OnboardingStage data )
	{
		this.index			= index;

		_imageIcon.sprite	= data.icon;
		_imageLines.sprite	= data.iconLines;
		_imageIcon.SetNativeSize();
		_imageLines.SetNativeSize();
		_textInstruction.text	= LocalisationController.instance.GetString( data.text );
		_buttonContainer.gameObject.SetActive( data.showButtons );

		// Samples the show animation at time 0 so the icon starts from that state each time the
		// panel is filled.
		iconAnimation.SampleAndHold( "OnboardingIconShow", 0.0f );
	}


	public void	SetLayout( float width, float height )
	{
		RectTransform	rt	= GetComponent<RectTransform>();
		rt.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, width );
		rt.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, height );
	}


	public void	Hide()
	{
		if( !_showing )
		{
			return;
		}

		_showing = false;

		iconAnimation.Play( "OnboardingIconHide" );
	}


	public void	Show()
	{
		if( _showing )
		{
			return;
		}

		_showing = true;

		iconAnimation.Play( "OnboardingIconShow" );
	}
}
