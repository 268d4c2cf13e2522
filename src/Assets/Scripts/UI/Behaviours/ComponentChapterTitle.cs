/*
 * Fills a chapter page's labels with localised index, title, description and call-to-action text.
 * It formats the time as a value and a unit. It serves as the display for the chapter scroll, and
 * can also be given a separate time to show instead of the chapter's own display time.
 */
using TMPro;
using UnityEngine;
using Localisation;
using DG.Tweening;
using UnityEngine.UI;

public class ComponentChapterTitle : MonoBehaviour, IDataScrollDisplay<Chapter>
{
	[ SerializeField ] private TextMeshProUGUI	_chapterIndex		= null;
	[ SerializeField ] private TextMeshProUGUI	_chapterTitle		= null;
	[ SerializeField ] private TextMeshProUGUI	_chapterDescription	= null;
	[ SerializeField ] private TextMeshProUGUI	_timeValue			= null;
	[ SerializeField ] private TextMeshProUGUI	_timeUnit			= null;
	[ SerializeField ] private TextMeshProUGUI	_ctaLabel			= null;
	[ SerializeField ] private Button			_buttonCTA			= null;


	public 	Button	buttonCTA
	{
		get { return _buttonCTA; }
	}


	public void	SetLayout( float width, float height )
	{
		RectTransform	rt	= GetComponent<RectTransform>();
		rt.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, width );
		rt.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, height );
	}


	public void Setup( int index, Chapter data )
	{
		// The index from the scroll is not used; the chapter's own GetIndex value fills the index
		// label.
		Setup( data );
	}


	public void Setup( Chapter chapter )
	{
		Setup( chapter, chapter.GetTime().GetDisplayTime() );
	}


	public void Setup( Chapter chapter, TimerUtil.TimeData time )
	{
		_chapterIndex.text				= LocalisationController.instance.GetString(chapter.GetIndex());
        _chapterTitle.text				= LocalisationController.instance.GetString(chapter.GetTitle());
        _chapterDescription.text		= LocalisationController.instance.GetString(chapter.GetDescription());

		// The CTA label and both time fields are optional, so prefabs without them still work.
		if( _ctaLabel != null )
		{
			_ctaLabel.text			= LocalisationController.instance.GetString( chapter.GetCTA() );
		}

		if( _timeUnit != null && _timeValue != null )
		{
			if( time.unit == TimerUtil.TimeUnit.Zero )
			{
				_timeValue.text = "0";
			}
			else if( time.unit == TimerUtil.TimeUnit.MicroSecond )
			{
				// The last argument is 0.1 only when the value is above the 1e-35 threshold, and 0
				// otherwise.
				_timeValue.text = MicroSecondBlend.Format( time.value, 0, 36, time.value > 0.00000000000000000000000000000000001f ? 0.1f : 0.0f );
			}
			else
			{
				_timeValue.text = time.GetValue();
			}

			_timeUnit.text	= TimeBlendOutput.GetUnitString( time.value, time.unit );
		}
	}
}
