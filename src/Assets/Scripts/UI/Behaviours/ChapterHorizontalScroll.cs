/*
 * Pages through Chapter data using ComponentChapterTitle displays; all behaviour comes from the
 * generic base.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class ChapterHorizontalScroll : AbstractHoriztonalDataScroll<Chapter, ComponentChapterTitle>
{
}
