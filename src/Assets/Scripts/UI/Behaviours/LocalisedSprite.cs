/*
 * At Start, sets the Image's sprite from the first entry whose language matches the current one.
 * With no match, the sprite is left as it was.
 */
using UnityEngine;
using UnityEngine.UI;
using Localisation;

[ RequireComponent( typeof( Image ) ) ]
public sealed class LocalisedSprite : MonoBehaviour
{
	[ SerializeField ] private SpriteData[]	_sprites	= new SpriteData[ 0 ];

	[ System.Serializable ]
	private class SpriteData
	{
		public Sprite	sprite;
		/// <summary>
		/// New entries default to "en".
		/// </summary>
		public string	language	= "en";
	}


	private void Start()
	{
		string	current	= LocalisationController.instance.currentLanguage;

		for( int i = 0, len = _sprites.Length; i < len; ++i )
		{
			SpriteData	data	= _sprites[ i ];

			if( data.language == current )
			{
				Image	image	= GetComponent<Image>();
				image.sprite	= data.sprite;

				return;
			}
		}
	}
}
