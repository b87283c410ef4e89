/*
 * Depot picker settings whose Type string picks the component to create.
 */
using System;

[Documentation("Picker (used internally).", DocumentationAttribute.EInfoType.Building)]
public class DepotInfo : PickerInfo
{
	public override Type InstantiationType
	{
		// "Entry" yields EntryHopperCC, "Exit" yields ExitHopperCC and "Storage" yields
		// DepotStorageCC. Any other value, including null, throws ArgumentException.
		get
		{
			string type = this.Type;
			if (type == "Entry")
			{
				return typeof(EntryHopperCC);
			}
			if (type == "Exit")
			{
				return typeof(ExitHopperCC);
			}
			if (!(type == "Storage"))
			{
				throw new ArgumentException("Illegal type " + this.Type);
			}
			return typeof(DepotStorageCC);
		}
	}

	[Documentation("Type of picker (Entry, Exit or Storage).", DocumentationAttribute.EInfoType.Unspecified)]
	public string Type;

	[Documentation("How many tiles can be reserved per logistics target (to prevent deadlocks).", DocumentationAttribute.EInfoType.Unspecified)]
	public int TileLimitPerLogisticsTarget = 1;
}
