/*
 * Fits a newly created GameObject with the runtime parts its ObjectType describes. Setup runs a
 * fixed sequence: box collider and optional NavMesh obstacle, effect prefabs with their particles
 * and lights, an animation controller, one controller per component info, and, on request, extra
 * child spawns. Last it registers the object with the system repo. Extra spawns are stored in the
 * object's meta so they can be found again later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AI;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class ObjectComponentFactory {
    [Inject, NotNull] PlayerSettings  settings          = default;
    [Inject, NotNull] ObjectTypeRepo  objectTypeRepo    = default;
    [Inject, NotNull] ObjectFactory   objectFactory     = default;
    [Inject, NotNull] SystemRepo      systemRepo        = default;
    
    [Inject, NotNull] InjectionFastPath injectionFastPath = default;

    public void Setup([NotNull] GameObject go, [NotNull] ObjectType type, bool addedSpawns) {
      if(go   == null) throw new ArgumentNullException(nameof(go));
      if(type == null) throw new ArgumentNullException(nameof(type));

      AddCollider(go, type, type.modelInfo);
      AddSpecialEffects(go, type.modelInfo);
      AddAnimationController(go, type.modelInfo, type);
      AddControllers(go, type, type.elements);
      if(addedSpawns) AddAdditionalSpawns(go, type);

      systemRepo.Register(go);
    }
    
    /// <summary>
    /// AdditionalSpawns holds one spawn per line as "type,x,y,z,yaw". The offset is rotated by the
    /// parent's rotation and added to its position. Example: a parent at (10,0,10) with yaw 90 and
    /// offset (1,0,0) spawns at (10,0,9). A yaw field of 45 gives 135.
    /// </summary>
    private void AddAdditionalSpawns([NotNull] GameObject go, [NotNull] ObjectType basetype) {
      if(go       == null) throw new ArgumentNullException(nameof(go));
      if(basetype == null) throw new ArgumentNullException(nameof(basetype));
      var add = basetype.baseInfo.AdditionalSpawns;
      if(add == null) return;
      foreach(var s in add.Trim().Split('\n').Where(e => e != null).Select(s => s.Trim())) {
        var split = s.Split(',');
        if(split.Length != 5) throw new Exception("Invalid additional spawn: " + s);
        var t = objectTypeRepo.Get(split[0].NN());
        if(t == null) throw new NullReferenceException($"type {split[0]} in {s}");
        var pos_x = split[1].NN().ToFloat();
        var pos_y = split[2].NN().ToFloat();
        var pos_z = split[3].NN().ToFloat();
        var dir = new Vector3(pos_x, pos_y, pos_z);
        var rot = split[4].NN().ToFloat() + go.SafeRotation().eulerAngles.y;
        var p = go.SafePosition() + go.SafeRotation() * dir;
        var spawned = objectFactory.Create(t, p.x, p.z, null, p.y, rot);
        // Parented with world position kept, then recorded in meta.additionalSpawns so teardown
        // can reach the spawn.
        spawned.transform.SetParent(go.transform, true);
        var meta = go.Meta();
        meta.additionalSpawns ??= new List<GameObject>();
        meta.additionalSpawns.Add(spawned);
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void AddCollider([NotNull] GameObject go, [NotNull] ObjectType type, [NotNull] ModelInfo mi) {
      if(type.NeedsCollisionBox) {
        var bc = go.AddComponentNotNull<BoxCollider>();
        bc.bounds.Encapsulate( mi.Prefabs[0].NN()[0].NN().mesh.bounds );
        float x = Mathf.Max(0.5f, Mathf.Min(5f, bc.bounds.size.x));
        float y = Mathf.Max(0.5f, Mathf.Min(.25f, bc.bounds.size.y));
        float z = Mathf.Max(0.5f, Mathf.Min(5f, bc.bounds.size.z));
        if(type.actorInfo != null) { x += .125f; y += .125f; z += .125f; }
        if(type.mountainInfo != null) y = 2f;
        bc.size = new Vector3(x, y, z);
        float minSize = 0.33f; // minimum allowed size
        if(mi.BoundingBoxExtent != Vector3.zero)
          bc.size = new Vector3(
            Mathf.Max(minSize, mi.BoundingBoxExtent.x),
            Mathf.Max(minSize, mi.BoundingBoxExtent.y),
            Mathf.Max(minSize, mi.BoundingBoxExtent.z));
        // The obstacle uses the clamped x and z from before any BoundingBoxExtent replacement, a
        // fixed height of 2, and carving.
        if(type.baseInfo.AddCollider) {
          var bc2 = go.AddComponent<NavMeshObstacle>();
          if(bc2 == null) throw new NullReferenceException("bc");
          bc2.center = new Vector3(0f, 0.5f, 0f);
          bc2.size = new Vector3(x, 2f, z);
          bc2.carving = true;
        }
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void AddAnimationController([NotNull] GameObject go, [NotNull] ModelInfo type, [NotNull] ObjectType objecttype) {
      if(go         == null) throw new ArgumentNullException(nameof(go));
      if(type       == null) throw new ArgumentNullException(nameof(type));
      if(objecttype == null) throw new ArgumentNullException(nameof(objecttype));
      // Single-frame or frameless models get no animation controller.
      if(type.AnimationFrames <= 1) return;
      var ac = go.AddComponentNotNull<AnimationCC>();
      ac.InjectFrom(injectionFastPath);
      ac.Init(type, objecttype);
      if(type.AnimationAutoStart) {
        ac.SetAnimation(type.AnimationAutoSync? "AutoAnimationSync" : "AutoAnimation");
      }
    }

    private void AddControllers(
      [NotNull] GameObject go, [NotNull] ObjectType type,
      [NotNull] IEnumerable<ComponentInfo> components
    ) {
      foreach(var c in components) {
        if(c == null) continue;
        if(c.InstantiationType == null) continue;
        // Audio components spawn by chance: with SpawnChance 0.3, a roll above 0.3 skips it, about
        // 70% of the time.
        if(c.GetType() == typeof(AudioInfo) && UnityEngine.Random.value > ((AudioInfo)c).SpawnChance)
          continue;
        try {
          // Each added component must be a MetaWorldObjectController. Its Init is found by
          // reflection and called with the component info and the object type. Any failure is
          // logged and rethrown with the type and object name.
          var component = go.AddComponent(c.InstantiationType) as MetaWorldObjectController;
          if(component == null) throw new NullReferenceException("component");
          component.InjectFrom(injectionFastPath);
          component.GetType().GetMethod("Init").NN("GetMethod").Invoke(component, new object[] {c, type});
        } catch (Exception e) {
          Debug.LogError(e);
          throw new Exception($"Error instantiating {c.InstantiationType} for {go.name}", e);
        }
      }
    }

    private void AddSpecialEffects([NotNull] GameObject go, [NotNull] ModelInfo mi) {
      if(go == null) throw new ArgumentNullException(nameof(go));
      // SpecialPrefabs is a ';'-separated list of "name" or "name,x,y,z" entries. Empty names are
      // skipped. Each prefab loads from Resources at effects/name/name, and a missing one throws.
      foreach(var e in mi.SpecialPrefabs.Trim().Split(';')) {
        var elements = e.Split(',');
        var name_ = elements[0].NN("elements[0]").Trim();
        if(string.IsNullOrEmpty(name_)) continue;
        var resource = Resources.Load("effects/" + name_ + "/" + name_) as GameObject;
        if(resource == null) throw new Exception("Prefab " + name_ + " could not be loaded.");
        var ego = UnityEngine.Object.Instantiate(resource, go.transform, false).NN("instantiate");
        if(ego == null) throw new NullReferenceException("ego");
        if(Math.Abs(mi.SpecialHeight) > 0.01f)
          ego.transform.NN("?").localPosition = mi.SpecialHeight * Vector3.up;
        // The optional x,y,z offset is added on top of the SpecialHeight lift.
        if(elements.Length >= 4) {
          var a = elements[1].NN("?").ToFloat();
          var b = elements[2].NN("?").ToFloat();
          var c2 = elements[3].NN("?").ToFloat();
          ego.transform.localPosition += new Vector3(a, b, c2);
        }
        foreach(var ps in ego.GetComponentsInChildren<ParticleSystem>().NN("ps")) {
          if(ps == null) continue;
          // A default FogColor1 leaves the particle colour as authored; otherwise the start colour
          // is a random pick between the two fog colours.
          if(mi.FogColor1 != default) {
            var main = ps.main;
            main.startColor = new ParticleSystem.MinMaxGradient(mi.FogColor1, mi.FogColor2);
          }
        }
        foreach(var compic in ego.GetComponentsInChildren<Light>().NN("compic")) {
          // Shadow setting 2 means soft, 1 hard, anything else none.
          compic.shadows = settings.Shadows.value == 2 ? LightShadows.Soft
                         : settings.Shadows.value == 1 ? LightShadows.Hard
                         : LightShadows.None;
          if(mi.SpecialLightIntensity > 0f) compic.intensity = mi.SpecialLightIntensity;
          if(mi.SpecialLightColor != new Color(0, 0, 0, 0)) compic.color = mi.SpecialLightColor;
          if(mi.SpecialLightRange > 0f) compic.range = mi.SpecialLightRange;
          if(mi.SpecialLightNearPlane > 0f) compic.shadowNearPlane = mi.SpecialLightNearPlane;
          if(!settings.Lights) UnityEngine.Object.Destroy(compic);
          compic.cullingMask = 1335; // remove actor layer. Actors have lights on their eyes.
        }
        if(mi.SpecialLightFlicker > 0f) {
          foreach(var flickerIC in ego.GetComponentsInChildren<Flicker>().NN("CompIC"))
            flickerIC.amplitude = mi.SpecialLightFlicker;
        }
        // Flicker components are removed when the Lights setting is off, just like the lights they
        // drive.
        foreach(var compic2 in ego.GetComponentsInChildren<Flicker>().NN("CompIC")) {
          if(!settings.Lights) UnityEngine.Object.Destroy(compic2);
        }
      }
    }

}
