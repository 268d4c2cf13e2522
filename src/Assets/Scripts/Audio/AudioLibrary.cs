/*
 * Maps string keys to audio clips in an asset. The serialized _items array is turned into a
 * dictionary after each deserialization, and every lookup goes through that dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

[ CreateAssetMenu( menuName="Big Bang/Audio Library" ) ]
public class AudioLibrary : ScriptableObject, ISerializationCallbackReceiver
{
	[ SerializeField ] private	AudioLibraryItem[]	_items	= null;

	private Dictionary<string,AudioLibraryItem>	_lookup	= null;


	public AudioClip	GetClipForKey( string key )
	{
		// A key with no entry gives null rather than throwing.
		return _lookup.ContainsKey( key ) ? _lookup[ key ].clip : null;
	}


	public string[]	GetKeys()
	{
		int			i	= 0;
		int			len	= _items.Length;
		string[] 	keys= new string[ len ];

		for( ; i < len; ++i )
		{
			keys[ i ]	= _items[ i ].key;
		}

		return keys;
	}


	public void 	OnAfterDeserialize()
	{
		_lookup			= new Dictionary<string,AudioLibraryItem>();

		for( int i = 0, len = _items.Length; i < len; ++i )
		{
			AudioLibraryItem	item	= _items[ i ];

			// When keys repeat, the first item in array order wins and later duplicates are
			// skipped.
			if( !_lookup.ContainsKey( item.key ) )
			{
				_lookup.Add( item.key, item );
			}
		}
	}


	public void 	OnBeforeSerialize()
	{
	}
}
