/*
 * Shows an InfoCard's localised button text, and keeps the card, exposed next to the button, for
 * code that responds to clicks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Localisation;

public class ComponentQuestion : MonoBehaviour
{
	[ SerializeField ] private Button		_button	= null;
	[ SerializeField ] private TextMeshProUGUI	_text	= null;
	
	public 	Button	button	{ get { return _button; } }
	public	InfoCard	card	{ get; private set; }


	public void	Setup( InfoCard card )
	{
		this.card	= card;

		_text.text	= LocalisationController.instance.GetString( card.ButtonText );
	}
}
