/*
 * Deactivates its GameObject at Start unless the current language appears in the list; an empty
 * list always hides it.
 */
using UnityEngine;
using Localisation;

public sealed class LocalisedActive : MonoBehaviour
{
	[ SerializeField ] private string[]	_showForLanguages	= new string[ 0 ];


	private void Start()
	{
		string	current	= LocalisationController.instance.currentLanguage;

		if( System.Array.IndexOf( _showForLanguages, current ) == -1 )
		{
			gameObject.SetActive( false );
		}
	}
}
