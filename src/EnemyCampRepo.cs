using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

/// <summary>
/// Filled with every EnemyCampInfo definition; spawners pick camps by tile type from it.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, true)]
public class EnemyCampRepo : List<EnemyCampInfo>
{
    /// <summary>
    /// The camps sit in object types; a type the data deletes has already lost its camp.
    /// </summary>
    [Inject]
    private void Init([NotNull] ObjectTypeRepo objectTypeRepo) => AddRange(objectTypeRepo.All.SelectMany(ot => ot.CIs<EnemyCampInfo>()));
}
