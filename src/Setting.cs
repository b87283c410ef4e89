/*
 * Holds one named, categorized player setting: an integer clamped to [min, max] for Binary and
 * Number types, or free text for String. Every change goes through Set, which fires
 * GameSettingsChanged.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class Setting
{
	[Inject]
	[NotNull]
	private SignalBus signalBus;

	/// <summary>
	/// True only for value 1, so a Number setting at 2 reads as false.
	/// </summary>
	public static implicit operator bool([NotNull] Setting s)
	{
		return s.value == 1;
	}

	public Setting([NotNull] string _category, [NotNull] string _name, int defaultvalue, Setting.SettingType _type = Setting.SettingType.Binary, int min = 0, int max = 1, [CanBeNull] Func<int, string, Localization, string> display = null, bool onlyMainMenu = false, [CanBeNull] Action _OnLeft = null, [CanBeNull] Action _onRight = null)
	{
		if (_category == null)
		{
			throw new ArgumentNullException("_category");
		}
		if (_name == null)
		{
			throw new ArgumentNullException("_name");
		}
		this.Inject<Setting>();
		this.min = min;
		this.max = max;
		this.display = display;
		this.name = _name;
		this.type = _type;
		this.category = _category;
		// Assigned directly rather than through Set, so valueString stays null and no signal fires
		// until the first Set.
		this.value = defaultvalue;
		this.OnlyMainMenu = onlyMainMenu;
		// The default arrow actions step by one through Set, so they are clamped and signalled
		// like any other change.
		this.OnLeft = (_OnLeft ?? new Action(delegate()
		{
			this.Add(-1);
		}));
		this.OnRight = (_onRight ?? new Action(delegate()
		{
			this.Add(1);
		}));
	}

	public void Toggle()
	{
		// Flips 0 and 1. On a Number setting at 3 it asks for -2, which Set clamps to min.
		this.Set((1 - this.value).ToString());
	}

	private void Add(int diff)
	{
		this.Set((this.value + diff).ToString());
	}

	public void Set([NotNull] string newval)
	{
		Setting.SettingType type = this.type;
		if (type != Setting.SettingType.Binary && type != Setting.SettingType.Number)
		{
			if (type == Setting.SettingType.String)
			{
				this.valueString = newval;
			}
		}
		else
		{
			// Parsed and clamped: with min 0 and max 1, "5" stores 1 and "-3" stores 0.
			this.value = Mathf.Min(Mathf.Max(newval.ToInt(), this.min), this.max);
			this.valueString = this.value.ToString();
		}
		this.signalBus.Fire<Signal.GameSettingsChanged>(null);
	}

	public readonly string name;

	public readonly string category;

	public int value;

	public int min;

	public int max;

	public string valueString;

	public bool OnlyMainMenu;

	public Setting.SettingType type;

	[NotNull]
	public Action OnLeft;

	[NotNull]
	public Action OnRight;

	[CanBeNull]
	public Func<int, string, Localization, string> display;

	public enum SettingType
	{
		Binary,

		Number,

		String
	}
}
