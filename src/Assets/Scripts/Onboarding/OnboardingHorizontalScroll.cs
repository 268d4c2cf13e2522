/*
 * Binds the generic horizontal scroll to OnboardingStage data and ComponentOnboardingPanel items,
 * adding no behaviour.
 */
using UnityEngine;

public class OnboardingHorizontalScroll : AbstractHoriztonalDataScroll<OnboardingStage, ComponentOnboardingPanel>
{

}
