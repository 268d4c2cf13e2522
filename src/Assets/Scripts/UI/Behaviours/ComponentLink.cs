/*
 * Shows a Link's localised name on a button, and keeps the Link, exposed next to the button, for
 * code that responds to clicks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Localisation;

public class ComponentLink : MonoBehaviour
{
	[ SerializeField ] private Button		_button	= null;
	[ SerializeField ] private TextMeshProUGUI	_text	= null;

	public 	Button	button		{ get { return _button; } }
	public 	Link	link		{ get; private set; }


	public void	Setup( Link link )
	{
		this.link	= link;

		_text.text	= LocalisationController.instance.GetString( link.Name );
	}
}
