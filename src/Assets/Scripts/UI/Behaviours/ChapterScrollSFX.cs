/*
 * Plays a tick sound as a timeline value changes. Ticks are spaced by the current chapter's marker
 * spacing, and their pitch rises with faster scrubbing. Setup must supply the chapters before time
 * is set. JumpTime moves the value without a tick.
 */
using UnityEngine;

[ RequireComponent( typeof( AudioSource ) ) ]
public class ChapterScrollSFX : MonoBehaviour
{
	[ SerializeField ] private AudioLibraryReference	_clip		= null;
	[ SerializeField ] private float					_spacingPerSecond = 50.0f;

	private AudioSource		_source		= null;
	private Coroutine		_routinePlay= null;
	private float			_time		= 0.0f;
	private float			_lastTime	= 0.0f;
	private float			_frequency	= 0.0f;
	private Chapter[]		_chapters	= null;


	protected void Start()
	{
		_source			= GetComponent<AudioSource>();
		_source.loop	= false;

		_time			= _lastTime = 0.0f;
		_frequency		= 1.0f;
	}


	public float	time
	{
		get
		{
			return _time;
		}

		set
		{
			if( _source == null )
			{
				Start();
			}

			Chapter	chapter	= GetChapterAtTime( value );
			float	dur		= chapter.GetTime().GetDuration();
			float	dist	= dur * _spacingPerSecond;

			float	space	= chapter.GetMarkerSpacing();
			float	count	= dist / space;
			// This reduces to marker spacing divided by _spacingPerSecond. Spacing 25 at 50 per
			// second gives a tick every 0.5 of time.
			_frequency		= dur / count;

			float	diff	= Mathf.Abs( value - _lastTime );

			if( diff > _frequency && value > 0)
			{
				// Example with frequency 0.5: a jump of 1 gives 0.5, which is clamped up to pitch
				// 1, and a jump of 3 gives 1.5.
				_source.pitch = Mathf.Clamp( diff / ( _frequency * 4.0f ), 1.0f, 1.5f );
				_source.PlayOneShot( _clip.GetClip() );

				_lastTime = value;
			}

			_time		= value;
		}
	}


	public void	JumpTime( float t )
	{
		_time		= t;
		_lastTime	= t;
	}


	public void	Setup( Chapter[] chapters )
	{
		_chapters	= chapters;
	}


	private Chapter	GetChapterAtTime( float currentTime )
	{
		float	cur	= 0.0f;
		int		i	= 0;
		int		len	= _chapters.Length;

		for( ; i < len; ++i )
		{
			Chapter	c	= _chapters[ i ];
			float	n	= cur + c.GetTime().GetDuration();

			if( currentTime < n )
			{
				return c;
			}

			cur	= n;
		}

		// Times past the end of the last chapter use the last chapter.
		return _chapters[ len - 1 ];
	}
}
