/*
 * Makes power lines instantiate as PowerLineCC and supplies their look processor.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

/**
 * Contains all (safed) information about a power line.
 **/

[DocumentationAttribute("A power line.",
	DocumentationAttribute.EInfoType.Building)]
public class PowerLineInfo : BuildingInfo
{
	public override Type InstantiationType => typeof(PowerLineCC);
}

/// <summary>
/// Uses only the default check, so only another power line on a tile joins.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class FourWayLookProcessorPowerLine : FourWayLookProcessor<PowerLineCC>
{
	/// <summary>
	/// Every power line, searched for neighbors by the base class.
	/// </summary>
	[Inject, NotNull, ItemNotNull] private List<PowerLineCC> roads;

	public override IEnumerable<PowerLineCC> GetCollection()
	{
		return roads;
	}
}
