/*
 * Builds overhang rules from the Overhang entries in every object type's model info. The
 * constructor stores each from=to entry together with the owning type's name. GetInfos expands
 * these entries into OverhangInfo records on its first call and caches them. A side of one
 * character or fewer is read as a tile level and matches every type with that level; a longer side
 * names a single type.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class OverhangRepo
{
	[NotNull] private readonly ObjectTypeRepo objectTypeRepo;
	[NotNull] private readonly List<string[]> intern = new List<string[]>();
	private List<OverhangInfo> infos;

	[Inject]
	public OverhangRepo([NotNull] ObjectTypeRepo _objectTypeRepo)
	{
		objectTypeRepo = _objectTypeRepo;

		foreach (var ot in objectTypeRepo.All.Where(ot => ot != null))
			if (!string.IsNullOrEmpty(ot.modelInfo.Overhang))
				foreach (var sOl in ot.modelInfo.Overhang.CommaSplit())
					intern.Add(new[] {sOl.Split('=')[0], sOl.Split('=')[1], ot.name});
	}

	[NotNull]
	public List<OverhangInfo> GetInfos()
	{
		// Expanded once and cached, so later calls return the same list.
		if (infos == null)
		{
			infos = new List<OverhangInfo>();
			foreach (var s in intern)
			{
				if (s[0] == null || s[1] == null || s[2] == null) throw new System.ArgumentException("Invalid info set for overhang.");
				// A side of 2 matches every type whose tileInfo.Level is 2. A one-character side
				// that is not a number makes int.Parse throw.
				var tos = s[1].Trim().Length <= 1 ? objectTypeRepo.All.Where(t => t.tileInfo != null && t.tileInfo.Level == int.Parse(s[1].Trim())) : new[] {objectTypeRepo.Get(s[1].Trim())};
				var froms = s[0].Trim().Length <= 1 ? objectTypeRepo.All.Where(t => t.tileInfo != null && t.tileInfo.Level == int.Parse(s[0].Trim())) : new[] {objectTypeRepo.Get(s[0].Trim())};
				foreach (var f in froms)
				foreach (var t in tos)
				{
					// Skips pairs that would make a type overhang onto itself.
					if (f == t) continue;
					infos.Add(new OverhangInfo
					{
						from = f.tileInfo,
						to = t.tileInfo,
						type = objectTypeRepo.Get(s[2].Trim())
					});
				}
			}
		}

		return infos;
	}
}
