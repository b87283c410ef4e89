/*
 * Describes an upgradeable building and supplies its runtime controller. The info holds the target
 * type name, the ingredients and whether the site must be cleared of items. The controller keeps
 * the placed ingredient objects and swaps their materials through TransparencyManager. On Upgrade
 * it replaces its own object with a construction job for the target type, on the same tile and
 * with the same rotation and prefab variation. Ingredient references are converted to and from a
 * string list around serialization.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

[System.Serializable]
[Documentation("Things that can upgraded (e.g. Bonfire→OutpostBonfire). Note that the target building still needs a BuildingRecipeInfo, even when it is only constructable via upgrading. The upgraded building should have the same size (in tiles) as the base building, otherwise a variety of bugs can occur.", DocumentationAttribute.EInfoType.Building)]
public class UpgradeableBuildingInfo : ComponentInfo {

	[Documentation("List of items needed to upgrade it.", DocumentationAttribute.EInfoType.Unspecified)]
	public String Ingredients;

	[Documentation("Type to which to upgrade to.", DocumentationAttribute.EInfoType.Unspecified)]
	public String TargetType;

    [Documentation("Don't clear items while upgrading (e.g. depot).", DocumentationAttribute.EInfoType.Unspecified)]
    public Boolean IgnoreItemsOnConstructionSite;

    /// <summary>
    /// Controller type that is instantiated for objects carrying this info.
    /// </summary>
    public override Type InstantiationType => typeof(UpgradeableBuildingCC);




}


public class UpgradeableBuildingCC : WorldObjectController<UpgradeableBuildingInfo> {

	[NotNull]
	public List<GameObject> ingredients = new List<GameObject>();

    [Inject, NotNull] DiContainer diContainer;
    [Inject, NotNull] InjectionFastPath injectionFastPath;
    [Inject, NotNull] ObjectFactory objectFactory;
    [Inject, NotNull] ObjectDestroyer objectDestroyer;
    [Inject, NotNull] ObjectTypeRepo objectTypeRepo;
    /// <summary>
    /// This field has no [Inject], so only InjectFrom sets it; while it is null, ConsumeIngredients
    /// and RestoreIngredients do nothing.
    /// </summary>
    [CanBeNull]
    TransparencyManager transparencyManager;



	public Boolean initiated;

	/// <summary>
	/// String form of ingredients, written before serialization and read back after delayed
	/// deserialization.
	/// </summary>
	public List<String> _ingredients = new List<String>();

    /// <summary>
    /// Takes dependencies from the shared fast-path object instead of container injection,
    /// including transparencyManager.
    /// </summary>
    public override void InjectFrom(InjectionFastPath _injectionFastPath) {
        injectionFastPath = _injectionFastPath;
        diContainer = injectionFastPath.diContainer;
        objectDestroyer = injectionFastPath.objectDestroyer;
        objectFactory = injectionFastPath.objectFactory;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        transparencyManager = injectionFastPath.transparencyManager;
    }

    public void ToggleActivation() {
		initiated = !initiated;
	}

	public void Upgrade() {

		// this == null catches a Unity object that has already been destroyed.
		if (this == null || gameObject == null)
			return;

		if (type.TargetType == null)
			throw new NullReferenceException("type.TargetType");

		ObjectType? targetType = objectTypeRepo.Get(type.TargetType);

		if (targetType is null)
			throw new NullReferenceException("targettype "+type.TargetType+" not found.");

		Tile? tile = this.GetTile();
		if (tile == null)
			throw new NullReferenceException("tile");

		if (transform == null)
			throw new NullReferenceException("transform");

		Single rotation = transform.rotation.eulerAngles.y;

		// Prefab variation is carried over from the object's meta when it has one; otherwise
		// variation 0 is used.
		Int32 meta = 0;
		if (gameObject.HasMeta())
			meta = gameObject.Meta().prefabNum;
		GameObject? go = objectFactory.Create(targetType, (Single)tile.x, (Single)tile.y, rot: rotation, variation: meta);

		ConstructionJobCC constructionJobCC =  diContainer.InstantiateComponent<ConstructionJobCC>(go);
        constructionJobCC.InjectFrom(injectionFastPath);

		if (targetType.recipeInfo == null)
			throw new NullReferenceException("targettype.recipeInfo");

		constructionJobCC.Init (targetType.recipeInfo, targetType);
		constructionJobCC.IsUpgradeJob = true;
		// Setting IgnoreItemsOnConstructionSite to true lets the job start without clearing items
		// from the site.
		constructionJobCC.needsToBeClearOfItems = !type.IgnoreItemsOnConstructionSite;

		// Ingredients, and then this object, are destroyed only after the new object and its
		// construction job exist.
		foreach (GameObject thing in ingredients) {
			objectDestroyer.Destroy (thing,true);
		}

		objectDestroyer.Destroy (gameObject,true);
	}

	public void ConsumeIngredients() {
		if (ingredients != null && transparencyManager != null) {
			foreach (GameObject thing in ingredients) {
				if (thing != null)
					transparencyManager.MakeTransparent (thing);
			}
		}
	}

	public void RestoreIngredients() {
		if (ingredients != null&&transparencyManager!=null) {
			foreach (GameObject thing in ingredients) {
				if (thing != null)
					transparencyManager.MakeTransparent (thing,1f);
			}
		}
	}
    public override void OnBeforeSerialize() {
        base.OnBeforeSerialize();
        SerializationUtil.GameObjectListToString(ingredients , ref _ingredients);
    }

    public override void OnDelayedDeserialize() {
        base.OnDelayedDeserialize();
        if (_ingredients != null)
            SerializationUtil.StringToGameObjectList(_ingredients, ingredients);
    }
}
