/*
 * Pairs a chapter index with one info card, fixed at construction.
 */
using UnityEngine;

public class QuestionVO
{
	public readonly int chapterIndex;
	public readonly InfoCard card;
	
	public QuestionVO(int chapterIndex, InfoCard card)
	{
		this.chapterIndex = chapterIndex;
		this.card = card;
	}
}
