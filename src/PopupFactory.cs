using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class PopupFactory {
  [Inject, NotNull]
  readonly DiContainer diContainer;

  /// <summary>
  /// Creates a standalone object at the position with a DamagePopup showing the given colour and
  /// text; the container injects its dependencies.
  /// </summary>
  public void Create(Vector3 position, Color color, [NotNull] string text) {
    if (text == null) throw new ArgumentNullException(nameof(text));
    var go = new GameObject("RegenPopup");
    if (go == null) throw new NullReferenceException(nameof(go));
    var goTransform = go.transform;
    if (goTransform == null) throw new ArgumentNullException(nameof(goTransform));
    goTransform.position = position;
    diContainer.InstantiateComponent<DamagePopup>(go).Init(color, text);
  }
}
