/*
 * Shows an array of data items as horizontal pages by recycling three display instances: previous,
 * active and next. They sit inside a content rect that slides left by one child width per index.
 * Init sizes the displays and jumps to a start page. JumpTo, MoveTo and drag swipes all end in
 * SetChildIndex, which rotates or rebuilds the three displays and raises EventChanged. The
 * displays are created in Start, so Init calls Start itself if it runs first.
 */
using DG.Tweening;
using UnityEngine;

[ RequireComponent( typeof( RectTransform ) ) ]
public abstract class AbstractHoriztonalDataScroll<T, P> : MonoBehaviour where P : MonoBehaviour, IDataScrollDisplay<T>
{
	/// <summary>
	/// Drags shorter than this, in viewport-local units, snap back to the current page instead of
	/// turning it.
	/// </summary>
	private const float kMinSwipeDelta = 70.0f;

	[ SerializeField ] protected RectTransform	_content;
	[ SerializeField ] protected RectTransform	_viewport;
	[ SerializeField ] protected P		_prefab			= null;
	[ SerializeField ] protected float	_scrollTweenTime= 0.3f;
	[ SerializeField ] protected bool	_inputEnabled	= false;

	public delegate void HorizontalDataSwipeScrollEvent( AbstractHoriztonalDataScroll<T, P> sender, int index );
	public event HorizontalDataSwipeScrollEvent EventChanged;

	public	bool	interactable { get; set; }
	public	int		childIndex { get { return _childIndex; } }
	public	T		active { get { return _data[ _childIndex ]; } }
	public	P		activeDisplay { get { return _active; } }
	public	P[]		displays { get { return new P[] { _prev, _active, _next }; } }

	protected Canvas	_canvas			= null;
	protected bool		_mouseDown		= false;
	protected Vector2	_mouseLast		= Vector2.zero;
	protected Vector2	_mouseStart		= Vector2.zero;
	protected float		_childWidth		= 0.0f;
	protected int		_childIndex		= 0;
	protected int		_childCount		= 0;

	private 	T[]	_data 	= null;
	private 	P	_active	= null;
	private 	P	_prev	= null;
	private 	P	_next	= null;


	protected void Start()
	{
		if( _viewport == null )
		{
			_viewport = GetComponent<RectTransform>();
		}

		_canvas			= _viewport.GetComponentInParent<Canvas>().rootCanvas;

		interactable	= true;

		// Guarded so that an early Start from Init and Unity's own later Start create the three
		// displays only once.
		if( _active == null )
		{
			_active 	= Instantiate( _prefab, _content, false );
			_prev 		= Instantiate( _prefab, _content, false );
			_next 		= Instantiate( _prefab, _content, false );
		}
	}


	public void	Init( T[] data, float childWidth, float childHeight, int startIndex = 0 )
	{
		if( _content == null )
		{
			return;
		}

		if( _active == null )
		{
			Start();
		}

		_data		= data;
		_childCount	= data.Length;
		_childWidth	= childWidth;

		_active.SetLayout( _childWidth, childHeight );
		_prev.SetLayout( _childWidth, childHeight );
		_next.SetLayout( _childWidth, childHeight );

		// -1 makes the JumpTo below see a changed index and fill every display, even when
		// startIndex equals the old index.
		_childIndex	= -1;
		JumpTo( startIndex );
	}


	public void	Init( T[] data, int startIndex )
	{
		if( _content == null )
		{
			return;
		}

		float childWidth 	= _content.rect.width;
		float childHeight 	= _content.rect.height;

		Init( data, childWidth, childHeight, startIndex );
	}
	

	public void	JumpTo( int index )
	{
		if( _content != null )
		{
			_content.anchoredPosition = GetAnchoredPositionForIndex( index );
		}

		SetChildIndex( index, 0 );
	}


	public void	MoveTo( int index, float time = 0.3f, Ease ease = Ease.OutQuad )
	{
		// Drag input is ignored until the tween's OnComplete turns this back on.
		interactable = false;

		int			i	= Mathf.Clamp( index, 0, _childCount - 1 );
		// Only a one-step move can rotate the existing displays; any other distance passes 0 so
		// all three are rebuilt. Example: from 3 to 4 gives 1, and from 3 to 6 gives 0.
		int			dir	= Mathf.Abs( i - childIndex ) == 1 ? i - childIndex : 0;
		Vector2		pos	= GetAnchoredPositionForIndex( i );

		_content.DOKill();
		_content.DOAnchorPos( pos, time ).SetEase( ease ).OnComplete( () =>
		{
			interactable = true;
		} );

		SetChildIndex( i, dir );
	}


	protected void Update()
	{
		if( !interactable || !_inputEnabled )
		{
			return;
		}

		if( Input.GetMouseButton( 0 ) )
		{
			Vector2	touch	= ( Input.touchCount > 0 ? Input.GetTouch( 0 ).position : 
				( Vector2 ) Input.mousePosition );

			Vector2	pos		= touch;

			RectTransformUtility.ScreenPointToLocalPointInRectangle( _viewport, touch, _canvas.worldCamera, 
				out pos );

			if( !_mouseDown )
			{
				_mouseDown  = true;
				_mouseLast	= pos;
				_mouseStart	= pos;

				// Grabbing the content stops any running snap tween, so the drag starts from where
				// the content is.
				_content.DOKill();
			}

			Vector2	anchor	= _content.anchoredPosition;
			anchor.x		+= ( pos.x - _mouseLast.x );
			_content.anchoredPosition	= anchor;
			_mouseLast		= pos;

		}
		else if( _mouseDown )
		{
			// On release the whole drag distance, from press to last position, decides the page.
			Move( _mouseLast.x - _mouseStart.x );
			_mouseDown		= false;
		}
	}


	public float	scroll
	{
		get
		{
			// Example: with a child width of 300 and x at -450, this gives 1.5.
			return -_content.anchoredPosition.x / _childWidth;
		}

		set
		{
			// The value is split into its two neighbouring indices and interpolated, so 1.5 lands
			// halfway between -300 and -600, at -450.
			Vector2	p0	= GetAnchoredPositionForIndex( Mathf.FloorToInt( value ) );
			Vector2	p1	= GetAnchoredPositionForIndex( Mathf.CeilToInt( value ) );
			float	per	= value - Mathf.Floor( value );
			_content.anchoredPosition = Vector2.Lerp( p0, p1, per );
		}
	}


	private void Move( float swipeDelta )
	{
		// A leftward drag past the threshold (delta below -70) advances, a rightward one goes
		// back, and anything shorter stays put. The result is clamped to the data range, so a
		// swipe past either end snaps back.
		int	inc			= swipeDelta < -kMinSwipeDelta ? 1 : swipeDelta > kMinSwipeDelta ? -1 : 0;
		int	index		= Mathf.Clamp( _childIndex + inc, 0, _childCount - 1 );
		Vector2	pos		= GetAnchoredPositionForIndex( index );

		_content.DOAnchorPos( pos, _scrollTweenTime ).SetEase( Ease.OutQuad );

        SetChildIndex( index, inc );
	}


	private Vector2	GetAnchoredPositionForIndex( int index )
	{
		return new Vector2( index * -_childWidth, 0.0f );
	}


	/// <summary>
	/// When the index is unchanged nothing is refilled and no event fires. Moving forward, the old
	/// previous display is reused as the new next and only it is refilled; moving back mirrors
	/// this.
	/// </summary>
	private void SetChildIndex( int index, int dir )
	{
		if( index != _childIndex )
		{
			_childIndex		= index;

			if( dir == 0 )
			{
				SetupDisplay( _active, _childIndex );
				SetupDisplay( _prev, _childIndex - 1 );
				SetupDisplay( _next, _childIndex + 1 );
			}
			else if( dir > 0 )
			{
				P	prev	= _prev;
				_prev		= _active;
				_active		= _next;
				_next		= prev;
				SetupDisplay( _next, _childIndex + 1 );
			}
			else if( dir < 0 )
			{
				P	next	= _next;
				_next		= _active;
				_active		= _prev;
				_prev		= next;
				SetupDisplay( _prev, _childIndex - 1 );
			}

			if( EventChanged != null )
			{
				EventChanged( this, index );
			}
		}
	}


	private void SetupDisplay( P display, int index )
	{
		// Slots outside the data, such as previous at index 0, are hidden.
		if( index < 0 || index >= _data.Length )
		{
			display.gameObject.SetActive( false );
			return;
		}

		display.gameObject.SetActive( true );
		// This positive offset is cancelled by the content's negative anchored position for the
		// same index.
		display.transform.localPosition = new Vector3( index * _childWidth, 0.0f, 0.0f );
		display.Setup( index, _data[ index ] );
	}
}
