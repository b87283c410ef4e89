using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Loaded needs find their NeedType by name from NeedRepo; a name with no match leaves needtype
/// null.
/// </summary>
[Serializable]
public class Need : ISerializationCallbackReceiver {
  [Inject, NotNull]
  NeedRepo needRepo;

  [CanBeNull]
  public NeedType needtype;

  [Range(0, 100)]
  public float fulfillment;

  [SerializeField]
  string _needtype;

  /// <summary>
  /// With no needtype, IsFulfilled and IsLow are both false, so they are complements only when a
  /// type is set.
  /// </summary>
  public bool IsFulfilled => needtype != null && fulfillment >= needtype.lowBelow;

  public bool IsLow => needtype != null && fulfillment < needtype.lowBelow;

  public bool IsCritical => needtype != null && fulfillment < needtype.criticalBelow;

  [Inject]
  public Need([NotNull] NeedType _nt) {
    needtype = _nt ?? throw new ArgumentNullException(nameof(_nt));
    // Random.Range with int bounds adds 0 to 9, capped at 100; StartFulfillment 95 plus 7 gives
    // 100.
    fulfillment = Mathf.Min(100, needtype.StartFulfillment + UnityEngine.Random.Range(0, 10));
  }

  public void Execute(float needFactor) {
    if (needtype != null) {
      // Each call applies a sixtieth of the per-minute rate; -30 per minute at needFactor 2 lowers
      // fulfillment by 1.
      fulfillment = Mathf.Clamp(fulfillment + (needtype.changePerMinute * needFactor / 60f), 0, 1000);
    }
  }

  public void Fulfill(float amount = 100f, float max = 100f) {
    fulfillment = Mathf.Clamp(fulfillment + amount, 0, max);
  }

  public void OnBeforeSerialize() {
    if (needtype != null) {
      _needtype = needtype.name;
    }
  }

  public void OnAfterDeserialize() {
    // Deserialization skips the constructor, so needRepo is only injected here, before the lookup
    // below.
    ExtInjection.Inject(this);
    if (needRepo == null) throw new NullReferenceException(nameof(needRepo));
    var found = needRepo.Needs.FirstOrDefault(n => n != null && n.name == _needtype);
    if (found == null) {
      Debug.LogWarning("Need not found: " + _needtype);
    }
    needtype = found;
  }
}
