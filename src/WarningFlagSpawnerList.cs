/*
 * Shared list of live warning flag spawners, bound as Single so each spawner adds itself to and
 * removes itself from the same instance.
 */
using System.Collections.Generic;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class WarningFlagSpawnerList : List<WarningFlagSpawnerCC> { }
