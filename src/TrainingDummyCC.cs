/*
 * Declares the training dummy building, whose info type creates TrainingDummyCC instances that
 * carry an enabled flag exposed through IDisableableBuilding.
 */
using System;
using UnityEngine;


[Documentation("Used by colonists to practice fighting.", DocumentationAttribute.EInfoType.Building)]
public class TrainingDummyInfo : BuildingInfo {
	public override Type InstantiationType => typeof(TrainingDummyCC);
}

[System.Serializable]
public class TrainingDummyCC : BuildingCC<TrainingDummyInfo>, IDisableableBuilding, IDeconstructable {
	/// <summary>
	/// Buildings start enabled, and ToggleBuildingEnabled flips this flag.
	/// </summary>
	public bool active=true;
	public void ToggleBuildingEnabled() { active = !active; }
	public bool IsBuildingEnabled() { return active; }

}
