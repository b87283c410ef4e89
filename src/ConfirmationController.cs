/*
 * Shows a single yes/no confirmation panel through a static instance set in Start. Open stores the
 * two callbacks and the message, and Yes or No runs its callback and then hides the panel.
 */
using JetBrains.Annotations;
using System;
using TMPro;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true, null, null, 6, false)]
public class ConfirmationController : MonoBehaviour
{
	private static ConfirmationController instance;

	public TextMeshProUGUI text;

	private Action OnYes;

	private Action OnNo;

	private void Start()
	{
		// The panel hides itself once registered, so it only appears when Open is called.
		instance = this;
		base.gameObject.SetActive(false);
	}

	public static void Open([CanBeNull] Action _OnYes, [CanBeNull] Action _OnNo, [CanBeNull] string _text)
	{
		// Before Start has run there is no panel, so the yes callback runs at once as if confirmed
		// and the no callback is dropped.
		if (instance == null)
		{
			Debug.LogWarning("Confirmation Controller not initialised");
			if (_OnYes != null)
			{
				_OnYes();
			}
		}
		else
		{
			instance.OnYes = _OnYes;
			instance.OnNo = _OnNo;
			if (instance.text != null)
			{
				instance.text.text = _text;
				Debug.Log("instance.text.text = " + instance.text.text);
			}
			instance.gameObject.SetActive(true);
		}
	}

	public void Yes()
	{
		if (OnYes != null)
		{
			OnYes();
		}
		// Unity's overloaded null check is true once the component has been destroyed.
		if (this == null)
		{
			throw new NullReferenceException("this");
		}
		if (this.gameObject == null)
		{
			throw new NullReferenceException("gameObject");
		}
		this.gameObject.SetActive(false);
	}

	public void No()
	{
		if (OnNo != null)
		{
			OnNo();
		}
		if (this == null)
		{
			throw new NullReferenceException("this");
		}
		if (this.gameObject == null)
		{
			throw new NullReferenceException("gameObject");
		}
		this.gameObject.SetActive(false);
	}
}
