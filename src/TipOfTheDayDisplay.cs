/*
 * Shows the tip-of-the-day list through a PageSelectionController, one page per tip. It opens on
 * the first tip and deactivates the GameController when opened.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

public class TipOfTheDayDisplay : MonoBehaviour, IPageSelectionClient
{
	private void Start()
	{
		// Registers first so the controller has this client when page 0 is shown.
		this.pageSelectionController.Register(this);
		this.pageSelectionController.SetPage(0);
	}

	public int NumberOfPages()
	{
		return this.tipOfTheDayGenerator.AllTips.Count;
	}

	/// <summary>
	/// i indexes AllTips directly, so it must be below NumberOfPages.
	/// </summary>
	public void ShowPage(int i)
	{
		this.text.text = this.tipOfTheDayGenerator.AllTips[i];
	}

	public void Open()
	{
		if (this == null)
		{
			throw new NullReferenceException("this");
		}
		base.gameObject.SetActive(true);
		// Reopening always returns to the first tip.
		this.pageSelectionController.SetPage(0);
		this.gameController.Deactivate();
	}

	public void Close()
	{
		if (this == null)
		{
			throw new NullReferenceException("this");
		}
		base.gameObject.SetActive(false);
	}

	[Inject]
	[NotNull]
	private TipOfTheDayGenerator tipOfTheDayGenerator;

	[Inject]
	[NotNull]
	private GameController gameController;

	[NotNull]
	public PageSelectionController pageSelectionController;

	[NotNull]
	public TextMeshProUGUI text;
}
