/*
 * Gathers building categories from every data container. Recalc runs on injection, after dataRepo
 * is filled. It first collects the distinct category names, then resolves each name through
 * CategoryForName to one BuildingCategoryInfo. When several containers define the same name, the
 * last match in container order wins. So Categories holds one entry per name, in first-seen order.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

[DocumentationAttribute("Building category.", DocumentationAttribute.EInfoType.Data)]
public class BuildingCategoryInfo : ComponentInfo {
    [DocumentationAttribute("Name of the category.", DocumentationAttribute.EInfoType.Unspecified)]
    public string CategoryName;
    [DocumentationAttribute("Name of the icon (can be a UI icon or the name of an object type).", DocumentationAttribute.EInfoType.Unspecified)]
    public string Icon;
}

[Bind(Bind.From.New, Bind.As.Single, true)]
public class BuildingCategoryRepo {
    [Inject]
    [NotNull]
    DataRepo dataRepo;

    [NotNull]
    [ItemNotNull]
    public BuildingCategoryInfo[] Categories;

    [Inject]
    public void Recalc() {
        // Null containers, null entries and entries without a CategoryName are skipped. Distinct
        // keeps the first occurrence, so for names "Farm, Wood, Farm" the order is Farm, Wood.
        var names = dataRepo.DataContainers.Where(dc => dc != null).SelectMany(dc => dc.CIs<BuildingCategoryInfo>()).Where(e => e != null && e.CategoryName != null).Select(e => e.CategoryName).Distinct().ToList();
        Categories = names.Select(CategoryForName).Where(e => e != null).ToArray();
    }

    /// <summary>
    /// This uses the same filter as Recalc, so every name Recalc passes has at least one match for
    /// Last to return. Example: "Farm" defined in containers A and then B resolves to B's entry.
    /// </summary>
    [NotNull]
    BuildingCategoryInfo CategoryForName([NotNull] string arg) => dataRepo.DataContainers.Where(dc => dc != null).SelectMany(dc => dc.CIs<BuildingCategoryInfo>()).Where(e => e != null && e.CategoryName != null && e.CategoryName.Equals(arg)).Last().NN("?");
}
