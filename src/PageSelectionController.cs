/*
 * Runs paged navigation with two arrow buttons and an optional "current / total" label, reading
 * the page count from the registered client and telling it which page to show. Start wires the
 * buttons to step one page and registers UpdateArrowsAndText with everySecondManager, so the
 * controls refresh repeatedly, not only on page changes.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class PageSelectionController : MonoBehaviour
{
	[NotNull] public WelmeraButton LeftButton;
	[NotNull] public WelmeraButton RightButton;
	[CanBeNull] public TextMeshProUGUI Text;
	/// <summary>
	/// With no client Pages is 0, so on page 0 both arrows are disabled and the label reads "1 /
	/// 0".
	/// </summary>
	private int Pages => Client?.NumberOfPages() ?? 0;
	[CanBeNull] public IPageSelectionClient Client;

	public int CurrentPage;

	[Inject]
	[NotNull]
	private EverySecondManager everySecondManager;

	public void Register([NotNull] IPageSelectionClient _client)
	{
		if (_client == null) throw new ArgumentNullException(nameof(_client));
		Client = _client;
		UpdateArrowsAndText();
	}

	private void Start()
	{
		if (LeftButton == null) throw new NullReferenceException(nameof(LeftButton));
		if (RightButton == null) throw new NullReferenceException(nameof(RightButton));
		if (gameObject.transform == null) throw new NullReferenceException("gameObject.transform");
		if (gameObject.transform.parent == null) throw new NullReferenceException("gameObject.transform.parent");
		if (Text == null) throw new NullReferenceException("Text on " + gameObject.transform.parent.name);

		if (everySecondManager == null) ExtInjection.Inject(this);
		LeftButton.onClicked.AddListener(() => { ChangePage(-1); });
		RightButton.onClicked.AddListener(() => { ChangePage(1); });
		UpdateArrowsAndText();
		everySecondManager.Register(UpdateArrowsAndText, gameObject, nameof(UpdateArrowsAndText));
	}

	private void ChangePage(int c)
	{
		// Steps outside 0..Pages-1 are dropped: with 3 pages and CurrentPage 2, a right click
		// gives 3 >= 3 and returns.
		if (CurrentPage + c < 0 || CurrentPage + c >= Pages) return;
		SetPage(CurrentPage + c);
	}

	public void SetPage(int c)
	{
		var client = Client;
		if (client == null) return;
		// No range check here, so direct callers must pass an index within 0..Pages-1.
		CurrentPage = c;
		UpdateArrowsAndText();
		client.ShowPage(CurrentPage);
	}

	private void UpdateArrowsAndText()
	{
		LeftButton.SetButtonEnabled(CurrentPage > 0);
		RightButton.SetButtonEnabled(CurrentPage < Pages - 1);
		if (Text != null) Text.text = (CurrentPage + 1) + " / " + Pages;
	}
}
