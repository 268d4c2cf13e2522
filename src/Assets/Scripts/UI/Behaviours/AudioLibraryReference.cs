/*
 * Pairs an AudioLibrary asset with a key; GetClip returns null when the key is absent.
 */
using UnityEngine;

[ System.Serializable ]
public class AudioLibraryReference
{
	public AudioLibrary	library;
	public string		key;


	public AudioClip	GetClip()
	{
		return library.GetClipForKey( key );
	}
}
