/*
 * Counts the buildings of the objective's object type through the tag repository. It also builds a
 * description from that type's localized text, with the building category's icon and localized
 * name added ahead of the base text.
 */
using JetBrains.Annotations;
using System.Linq;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: Build a kind of building. (Category name, construction count)
    /// </summary>
    public class ObjConstruct : AbstractCountingObjective
    {
        [Inject]
        [NotNull] private TagRepo tagRepo;
        [Inject]
        [NotNull] private BuildingCategoryRepo buildingCategoryRepo;

        public override int Current()
        {
            ObjectType type = objectTypeRepo.Get(info.ObjectType.NN("?"));
            return tagRepo.CountBuildings(type, true);
        }

        public override string DescGen()
        {
            ObjectType type = objectTypeRepo.Get(info.ObjectType.NN("?"));
            var catname = type.Category();
            // Only types with a category update additionalString, and it is set before
            // base.DescGen() is called. Otherwise it keeps whatever it held before.
            if (catname != null)
            {
                var loc = this.localization.Get("BuildingType." + catname);
                var info = buildingCategoryRepo.Categories.FirstOrDefault(c => c.CategoryName == catname);

                // The local info shadows the objective's info field. A matching category with Icon
                // "saw" gives "#saw# " followed by the localized name; with no matching category
                // the string starts with a single space.
                var icon = info != null ? "#" + info.Icon + "#" : "";
                this.additionalString = icon + " " + loc;
            }

            return type.localizedDesc + "\n" + base.DescGen();
        }
    }
}
