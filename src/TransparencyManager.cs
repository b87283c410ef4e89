/*
 * Replaces the materials of an object's mesh renderers, with or without its children, with one of
 * two materials from the material combiner.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class TransparencyManager {
	[Inject,NotNull]
    ObjectMaterialCombiner objectMaterialCombiner;


    public void MakeTransparent([NotNull] GameObject go, in float alpha = 0.3f, in Boolean includeChildren = true) {

        if (go == null)
            throw new System.ArgumentNullException(nameof(go));


        MeshRenderer[] componentsInChildren = includeChildren ? go.GetComponentsInChildren<MeshRenderer>() : go.GetComponents<MeshRenderer>();
        if (componentsInChildren == null)
            throw new System.ArgumentNullException(nameof(componentsInChildren));

        foreach (MeshRenderer? e in componentsInChildren) {
            if (e == null)
                continue;

            // Alpha only selects the material. Below 0.99, as with the default 0.3, gives index 1,
            // while 1 gives index 0; RestoreIngredients relies on the latter.
            e.material = objectMaterialCombiner.GetMaterial(alpha < 0.99f ? 1 : 0);
        }
    }
}
