/*
 * Configuration for a conveyor belt building. It names ConveyorBeltCC as the component to create,
 * and it holds the speed, direction, entry and exit heights, and the distributor and
 * tile-registration flags that the belt logic reads.
 */
using System;
using UnityEngine;

[Documentation(
	"A conveyor belt.",
	DocumentationAttribute.EInfoType.Building)]
public class ConveyorBeltInfo : BuildingInfo {

	public override Type InstantiationType {
		get {
			return typeof(ConveyorBeltCC);
		}
	}

	[Documentation(
		"How fast do elements move?",
		DocumentationAttribute.EInfoType.Unspecified)]
	public float Speed = 1/3f;

	[Documentation(
		"In which direction does it move?",
		DocumentationAttribute.EInfoType.Unspecified)]
	public Vector3 Direction;
	[Documentation(
		"Height in incoming direction.",
		DocumentationAttribute.EInfoType.Unspecified)]
	public float HeightIn;
	[Documentation(
		"Height in outgoing direction.",
		DocumentationAttribute.EInfoType.Unspecified)]
	public float HeightOut;

	[Documentation(
		"Is it a distributor? (can have multiple outputs)",
		DocumentationAttribute.EInfoType.Unspecified)]
	public bool IsDistributor;
	[Documentation(
		"Are items that stop on this belt registered to the tile?",
		DocumentationAttribute.EInfoType.Unspecified)]
	public bool CanRegisterToTile;

	public float HeightDiff {
		get {
			// This is positive when the belt rises toward its exit. For example, HeightIn 0 and
			// HeightOut 0.5 give 0.5.
			return HeightOut - HeightIn;
		}
	}

}
