/*
 * Plays the referenced library clip through SoundController's UI sound method whenever the Button
 * on this GameObject is clicked. The listener is added in Start.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ RequireComponent( typeof( Button ) ) ]
public class ButtonSFX : MonoBehaviour
{
	[ SerializeField ] private AudioLibraryReference	_audio	= null;


	protected void Start()
	{
		GetComponent<Button>().onClick.AddListener( HandleClick );
	}


	private void HandleClick()
	{
		Singleton<SoundController>.Instance.PlayUISound( _audio.GetClip() );
	}
}
