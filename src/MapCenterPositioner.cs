/*
 * On injection, moves this object to the map's middle, e.g. a size casting to 128 gives (64, 0,
 * 64), then removes only this component.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class MapCenterPositioner : MonoBehaviour {
    [Inject]
    private void Init([NotNull] MapSizeInfo msi) {
        if (this == null) throw new NullReferenceException("this");
        if (transform != null) {
            transform.position = new Vector3((int)msi / 2f, 0f, (int)msi / 2f);
        }

        Destroy(this);
    }
}
