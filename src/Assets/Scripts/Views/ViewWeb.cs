/*
 * Holds references to a close button and a fill RectTransform; it declares no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UView;
using UnityEngine.EventSystems;


public class ViewWeb : AbstractView
{

	// Serialized Fields
	// ------------------------------------------------
	[SerializeField] Button _buttonClose;
	[SerializeField] RectTransform _fill;
}
