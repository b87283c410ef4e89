/*
 * Builds the inserter's arm as a chain of pivots: an empty container under the inserter holds part
 * 1, and a second container under part 1 holds part 2. Each container is raised by its part's
 * offset and the part inside is lowered by the same amount, so the container acts as a joint at
 * that height while the part keeps its place. CreatePartObjects builds part 1 first because part 2
 * is parented to it, and then resets the pose with UpdateAngle(0).
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class InserterPartFactory {
        
    [Inject, NotNull]
    private ObjectFactory objectFactory;

    [Inject, NotNull]
    private ObjectTypeRepo objectTypeRepo;

    /// <summary>
    /// Called from InserterCC.Start one frame after the building starts.
    /// </summary>
    public void CreatePartObjects([NotNull] InserterCC inserter) {
            
        var part1 = Part1(inserter);
        Part2(inserter, part1);
        inserter.UpdateAngle(0);
    }

    private void Part2([NotNull] InserterCC inserter, GameObject part1) {
        if (part1 == null) {
            throw new System.NullReferenceException(nameof(part1));
        }

        // Part 2's container hangs from part 1, not from the inserter, so it inherits part 1's
        // rotation and the two rotations set by UpdateAngle add up.
        inserter.part2Cont = new GameObject();
        if (inserter.part2Cont == null) {
            return;
        }
        var part2ContTransform = inserter.part2Cont.transform;
        if (part2ContTransform == null) {
            throw new System.ArgumentNullException(nameof(part2ContTransform));
        }
        part2ContTransform.SetParent(part1.transform);
        // With a Part2Offset of 0.5, the container sits 0.5 above part 1's origin and the part
        // sits 0.5 below the container, back at that origin but turning about the raised point.
        part2ContTransform.localPosition = Vector3.up * inserter.type.Part2Offset;
        part2ContTransform.localRotation = Quaternion.identity;
        var typePart2Prefab = inserter.type.Part2Prefab;
        if (typePart2Prefab == null) {
            throw new System.ArgumentNullException(nameof(typePart2Prefab));
        }
        var part2 = objectFactory.Create(objectTypeRepo.Get(typePart2Prefab), inserter.part2Cont);
        // If the factory returns null, the empty container stays in place without a part.
        if (part2 == null) {
            return;
        }
        var part2Transform = part2.transform;
        if (part2Transform == null) {
            throw new System.ArgumentNullException(nameof(part2Transform));
        }
        part2Transform.SetParent(inserter.part2Cont.transform);
        part2Transform.localPosition = -Vector3.up * inserter.type.Part2Offset;
        part2Transform.localRotation = Quaternion.identity;
    }

    [NotNull]
    private GameObject Part1([NotNull] InserterCC inserter) {
        // Part 1's container hangs from the inserter's own transform, so it turns with the
        // building.
        inserter.part1Cont = new GameObject();
        var part1ContTransform = inserter.part1Cont.transform;
        if (part1ContTransform == null) {
            throw new System.ArgumentNullException(nameof(part1ContTransform));
        }
        part1ContTransform.SetParent(inserter.gameObject.transform);
        part1ContTransform.localPosition = Vector3.up * inserter.type.Part1Offset;
        part1ContTransform.localRotation = Quaternion.identity;
        var typePart1Prefab = inserter.type.Part1Prefab;
        if (typePart1Prefab == null) {
            throw new System.ArgumentNullException(nameof(typePart1Prefab));
        }
        // The created part is re-parented and offset below, undoing the container's lift.
        var part1 = objectFactory.Create(objectTypeRepo.Get(typePart1Prefab), inserter.part1Cont);
        var part1Transform = part1.transform;
        if (part1Transform == null) {
            throw new System.ArgumentNullException(nameof(part1Transform));
        }
        part1Transform.SetParent(inserter.part1Cont.transform);
        part1Transform.localPosition = -Vector3.up * inserter.type.Part1Offset;
        part1Transform.localRotation = Quaternion.identity;

        return part1;
    }
}
