/*
 * Starts road building with the RoadLayer's current road type. ExecuteSimpleMultiBuild filters the
 * dragged tiles, pays the recipe for the whole batch up front, creates one road per tile, then
 * removes duplicate roads and cancels input. Update fills the size preview with needed and
 * available counts for each ingredient, based on the drag area. Activate and Deactivate switch
 * that preview on and off and take text updates away from the drag processor, then give them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BuildTools;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DoRoadBuildStart : AbstractDoBuilderStart<DoRoadBuildExecute, DoRoadBuildExecute.RoadPart, RoadNode> {
	[Inject(Optional = true)]
	[CanBeNull]
	RoadLayer roadLayer;

	[NotNull]
	[Inject]
	ObjectFactory objectFactory;
	[NotNull]
	[Inject]
	RoadNetworkManager roadNetworkManager;
	[NotNull]
	[Inject]
	DiContainer diContainer;
	[NotNull]
	[Inject]
	InjectionFastPath injectionFastPath;
	[NotNull]
	[Inject]
	ObjectDestroyer objectDestroyer;
	[NotNull]
	[Inject]
	RecipeUtil recipeUtil;
	[NotNull]
	[Inject]
	DragProcessor dragProcessor;

	protected override bool CanBuild(Tile tile) {
		return buildabilityChecker.CanBuildRoad(tile);
	}

	public override bool AllowSimpleMultiBuild() {
		return true;
	}

	/// <summary>
	/// Ingredients are taken for the filtered tile count before placement; only tiles that pass
	/// CanBuildRoad are counted.
	/// </summary>
	public override void ExecuteSimpleMultiBuild(IEnumerable<Tile> tiles) {
		// Without a RoadLayer, no tile is filtered, charged or built, but duplicate cleanup and
		// the input cancel still run.
		if(roadLayer != null) {
			ObjectType roadType = roadLayer.GetRoadType();
			BuildingRecipeInfo recipeInfo = roadType.recipeInfo;

			//remove existing roads from selection
			tiles = tiles
				.Where(t => t != null)
				.Where(buildabilityChecker.CanBuildRoad)
				.Where(tile => tile.road == null || !tile.road.gameObject.HasMeta() || tile.road.gameObject.GetObjectType() != roadType)
				.ToList();

			// The recipe step runs only when roadType.recipeInfo is set. The ingredient list
			// itself comes from buildingRecipeInfo through BuildRecipe.
			if(recipeInfo != null) {
				List<List<GameObject>>? availableIngredients = null;
				List<string>? recipe = BuildRecipe();
				if(recipe != null) {
					// Requests ingredients for tiles.Count() copies of the recipe at once. A null
					// result means the stock is short, so a message listing the recipe's
					// ingredient names is fired and the method returns before anything is consumed
					// or built.
					availableIngredients = recipeUtil.GetIngredientsForMultipleRecipes(recipe, tiles.Count());
					if(availableIngredients == null) {
						string missingIngredients = recipe.Select(o => objectTypeRepo.Get(o).localizedName).Cat(", ");
						signalBus.Fire(new Signal.EventHappened(
							localization.Get("Message.Ingredients.Missing", missingIngredients),
							IconName(),
							null,
							null,
							MessageInfo.EJingle.Negative
						));
						return;
					}
					// ToList snapshots the flattened ingredient objects before any of them is
					// destroyed.
					foreach(var go in availableIngredients.SelectMany(x => x).ToList()) {
						objectDestroyer.Destroy(go);
					}
				}
			}

			foreach(Tile tile in tiles.Where(t => t != null).Where(buildabilityChecker.CanBuildRoad)) {
				objectFactory.Create(roadType.name, tile.x, tile.y);
			}
		}

		// Both calls run whether or not any roads were created.
		roadNetworkManager.CleanDuplicateRoads();
		inputManager.Cancel(true);
	}

	[CanBeNull]
	List<string> BuildRecipe() {
		if(roadLayer == null) {
			return null;
		}
		
		BuildingRecipeInfo recipeInfo = roadLayer.GetRoadType().buildingRecipeInfo;
		if(recipeInfo == null) {
			return null;
		}

		return Util.ParseRecipeString(recipeInfo.Ingredients);
	}
	
	public override void Update() {
		if(sizePreview != null && roadLayer != null) {
			List<string>? recipe = BuildRecipe();
			// With no recipe, the preview text is cleared and the warning state is left as it is.
			if(recipe == null) {
				sizePreview.text = "";
				return;
			}

			string newPreview = "";
			bool warn = false;
			// Grouping counts repeated ingredients. For example, recipe ["Stone","Stone","Wood"]
			// with a 3x2 drag needs 3*2*2 = 12 Stone and 6 Wood.
			foreach(var grouping in recipe.GroupBy(r => r)) {
				if(grouping != null && grouping.Key != null) {
					ObjectType objectType = objectTypeRepo.Get(grouping.Key);
					// Only objects that are available and stand on a player-faction tile count as
					// available.
					int avail = tagRepo
						.AllByType(objectType)
						.Count(o =>
							       o.Available() &&
							       o.GetTile()?.faction == Faction.Player
						);
					int need = dragProcessor.width * dragProcessor.height * grouping.Count();
					// One short ingredient is enough to switch on the warning color for the whole
					// preview.
					if(need > avail) {
						warn = true;
					}
					newPreview += $"{objectType.localizedName}: {need}/{avail} \n";
				}
			}

			sizePreview.SetWarning(warn);
			sizePreview.text = newPreview;
		}
	}

	public override void Activate() {
		base.Activate();
		bool val = true;
		sizePreview.SetEnabled(in val);
		// Stops the drag processor's own text updates until Deactivate. The width and height are
		// zeroed, so the preview shows a need of 0 before a drag starts.
		dragProcessor.UpdateText = false;
		dragProcessor.width = 0;
		dragProcessor.height = 0;
	}

	public override void Deactivate() {
		base.Deactivate();
		bool val = false;
		sizePreview.SetEnabled(in val);
		sizePreview.SetWarning(false);
		dragProcessor.UpdateText = true;
	}

	public override GameObject CreateCursorObject() {
		if(roadLayer == null) {
			// roadLayer is an optional injection, so a cursor object cannot be made without it.
			throw new Exception("roadLayer = null");
		}

		return simpleObjectCreator.Create(roadLayer.GetRoadType());
	}
}
