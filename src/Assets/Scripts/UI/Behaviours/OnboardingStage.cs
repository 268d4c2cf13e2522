/*
 * Serialized data for one onboarding page, shown by ComponentOnboardingPanel.
 */
using UnityEngine;

[ System.Serializable ]
public class OnboardingStage
{
	public string	text;
	public Sprite	icon;
	public Sprite	iconLines;
	public bool		showButtons;
}
