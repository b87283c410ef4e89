using System;
using System.Linq;
using JetBrains.Annotations;

public abstract partial class AbstractWorkshopInfo
{
    /// <summary>
    /// True when a workshop named in InheritRecipiesFrom is listed for the recipe; names are
    /// lowercased and trimmed, and inheritance is one level deep.
    /// </summary>
    private bool CanProduceRecipieViaInheritance([NotNull] string[] recipieWorkshops)
    {
        if (recipieWorkshops == null) throw new ArgumentNullException(nameof(recipieWorkshops));
        return !string.IsNullOrEmpty(InheritRecipiesFrom)
               && InheritRecipiesFrom.ToLower().CommaSplit().Any(w => recipieWorkshops.Any(r => r.Trim() == w.Trim()));
    }
}
