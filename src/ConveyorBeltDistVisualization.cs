/*
 * Draws connection markers for a distributor belt: each Update destroys the previous markers and
 * spawns one object halfway to every output and every input neighbour. Each marker is turned to
 * face the direction items flow and placed 0.002 above the belt's output height. Clear destroys
 * the spawned objects and empties the list.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Transient)]
public class ConveyorBeltDistVisualization {
    [NotNull] public List<GameObject> objects = new();
    [Inject] [NotNull] private SimpleObjectCreator simpleObjectCreator;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

    public void Update([NotNull] ConveyorBeltCC conv) {
        Clear();
        foreach (ConveyorPartOut o in conv.outs) {
            if (o.nextBelt == null) {
                continue;
            }

            if (o.nextBelt.transform == null) {
                continue;
            }

            if (conv.transform == null) {
                continue;
            }


            // Example: a belt at (0,0,0) and a next belt at (1,0,0) give a marker at (0.5,0,0).
            // Looking along +x gives a yaw of 90 degrees.
            Vector3 vector = (o.nextBelt.transform.position + conv.transform.position) / 2;
            Quaternion rotation = Quaternion.LookRotation(o.nextBelt.transform.position - conv.transform.position,
                Vector3.up);
            GameObject go = simpleObjectCreator.Create(objectTypeRepo.Get("ConveyorDistPart"), vector.x, vector.z,
                conv.type.HeightOut + 0.002f, rotation.eulerAngles.y);
            objects.Add(go);
        }

        foreach (ConveyorPartIn ins in conv.ins) {
            if (ins.previousBelt == null) {
                continue;
            }

            if (ins.previousBelt.transform == null) {
                continue;
            }

            if (conv.transform == null) {
                continue;
            }

            Vector3 vector = (ins.previousBelt.transform.position + conv.transform.position) / 2;
            // Inputs look from the upstream belt toward this belt, so their markers also point
            // along the flow.
            Quaternion rotation = Quaternion.LookRotation(conv.transform.position - ins.previousBelt.transform.position,
                Vector3.up);
            GameObject go = simpleObjectCreator.Create(objectTypeRepo.Get("ConveyorDistPartIn"), vector.x, vector.z,
                conv.type.HeightOut + 0.002f, rotation.eulerAngles.y);
            objects.Add(go);
        }
    }

    /// <summary>
    /// Must run before each rebuild, and is also called when a distributor is destroyed, so that
    /// markers are not left behind.
    /// </summary>
    public void Clear() {
        foreach (GameObject o in objects) {
            Object.Destroy(o);
        }

        objects.Clear();
    }
}
