using System.Collections.Generic;
using Zenject;

/// <summary>
/// Filled with every EnemyCampInfo definition; spawners pick camps by tile type from it.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, true)]
public class EnemyCampRepo : List<EnemyCampInfo>
{
}
