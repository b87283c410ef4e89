/*
 * Merges a collection of changes into an original in place. Each change element is either appended
 * or overwrites fields of the first original element of the same runtime type.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using ModestTree;
using Zenject;

[Bind]
public class CollectionModificationProcessor
{
	public void Apply([NotNull] InfoCollection changes, [NotNull] InfoCollection original)
	{
		if (changes == null)
			throw new ArgumentNullException(nameof(changes));
		if (original == null)
			throw new ArgumentNullException(nameof(original));
		foreach (var changeElement in changes.elements)
		{
			var original2 = original.elements.FirstOrDefault(e => e.GetType() == changeElement.GetType());
			// A WorkshopRecipeInfo is added as a new recipe unless it sets ReplaceExistingRecipe.
			if (original2 != null && changeElement is WorkshopRecipeInfo wri && !wri.ReplaceExistingRecipe)
				original2 = null;
			if (original2 == null)
			{
				original.elements.Add(changeElement);
				continue;
			}
			foreach (var f in changeElement.GetType().GetFields())
			{
				if (f.Name == "name")
				{
					continue;
				}
				if (f.Name == "basefilename")
				{
					continue;
				}
				// Only fields listed in DefinedFields are copied, so values the change left out
				// keep the original's.
				if (!changeElement.DefinedFields.Contains(f))
				{
					continue;
				}
				var thisval = f.GetValue(changeElement);
				var oldval = f.GetValue(original2);

				var shouldSetVal = thisval != null && !thisval.Equals(ModestTree.TypeExtensions.GetDefaultValue(f.GetType())) && !thisval.Equals(oldval);
				// Arrays are compared by content: {1,2} written over an equal {1,2} is a different
				// reference but is not rewritten.
				if (thisval != null && thisval.GetType().IsArray && oldval != null)
				{
					shouldSetVal &= !StructuralComparisons.StructuralEqualityComparer.Equals(thisval, oldval);
				}

				if (shouldSetVal)
				{
					f.SetValue(original2, thisval);
				}
			}
		}
	}
}
