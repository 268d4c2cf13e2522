/*
 * Fills three text fields with a chapter's localised index, title and transcript. Each value from
 * Chapter goes through LocalisationController.GetString before display.
 */
using TMPro;
using UnityEngine;
using Localisation;

public class ComponentTranscriptChapter : MonoBehaviour
{
	[ SerializeField ] private TextMeshProUGUI	_textChapterIndex	= null;
	[ SerializeField ] private TextMeshProUGUI	_textChapterTitle	= null;
	[ SerializeField ] private TextMeshProUGUI	_textChapterBody	= null;


	public void	Setup( Chapter chapter )
	{
		_textChapterIndex.text		= LocalisationController.instance.GetString( chapter.GetIndex() );
        _textChapterTitle.text		= LocalisationController.instance.GetString(chapter.GetTitle());
        _textChapterBody.text		= LocalisationController.instance.GetString(chapter.GetTranscript());
	}
}
