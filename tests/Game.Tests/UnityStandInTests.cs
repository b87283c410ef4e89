/*
 * Checks the engine behaviour the game code assumes. An object destroyed with Destroy still
 * compares non-null until the frame is stepped. A child transform combines its parent's position,
 * rotation and scale. MonoBehaviour messages come in a fixed order across frames, and JsonUtility
 * calls the serialization callbacks around its field rules. Probe records each message in the
 * static Calls list, EngineLoop.Step advances one frame, and EngineLoop.Reset in the constructor
 * starts each test afresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The engine rules the game rests on.</summary>
    [Collection("Engine")]
    public class UnityStandInTests
    {
        public UnityStandInTests() => EngineLoop.Reset();

        /// <summary>
        /// Static so that Probe can write to it without a reference to the test; it outlives single
        /// tests, so the lifecycle test clears it first.
        /// </summary>
        static readonly List<string> Calls = new List<string>();
        class Probe : MonoBehaviour
        {
            void Awake() => Calls.Add("Awake");
            void OnEnable() => Calls.Add("OnEnable");
            void Start() => Calls.Add("Start");
            void Update() => Calls.Add("Update");
            void OnDisable() => Calls.Add("OnDisable");
            void OnDestroy() => Calls.Add("OnDestroy");
        }

        [Serializable]
        public class Saved : ISerializationCallbackReceiver
        {
            public int a;
            [SerializeField] private string b;
            [NonSerialized] public int skipped;
            public Dictionary<string, int> map = new Dictionary<string, int>();
            public List<string> keys = new List<string>();
            public string B { get => b; set => b = value; }
            /// <summary>
            /// The dictionary is not written, so its keys are copied into the serialized list just
            /// before writing.
            /// </summary>
            public void OnBeforeSerialize() { keys = new List<string>(map.Keys); }
            /// <summary>
            /// On read the dictionary is rebuilt from the keys, each mapped to its own length
            /// rather than the saved value, so "four" comes back as 4.
            /// </summary>
            public void OnAfterDeserialize() { map = new Dictionary<string, int>(); foreach (var k in keys) map[k] = k.Length; }
        }

        [Fact]
        public void DestroyedObjectEqualsNullAfterTheFrame()
        {
            var go = new GameObject("x");
            UnityEngine.Object.Destroy(go);
            // Destroy is deferred, so the object still compares non-null until the frame is
            // stepped.
            Assert.True(go != null);
            EngineLoop.Step();
            Assert.True(go == null);
            Assert.False((bool)go);
            Assert.Null(UnityEngine.Object.FindObjectOfType<Probe>());
        }

        [Fact]
        public void HierarchyTransformsCompose()
        {
            var parent = new GameObject("p").transform;
            parent.position = new Vector3(10, 0, 0);
            parent.rotation = Quaternion.Euler(0, 90, 0);
            parent.localScale = new Vector3(2, 2, 2);
            var child = new GameObject("c").transform;
            child.SetParent(parent, false);
            child.localPosition = new Vector3(0, 0, 1);
            // Worked through: local (0,0,1) scaled by 2 is (0,0,2), yaw 90 turns +z into +x to
            // give (2,0,0), and adding the parent's (10,0,0) gives (12,0,0).
            Assert.True((child.position - new Vector3(12, 0, 0)).magnitude < 1e-4f);
            Assert.True((parent.InverseTransformPoint(child.position) - child.localPosition).magnitude < 1e-4f);
            // Passing true keeps the world position, so the detached child stays at (12,0,0).
            child.SetParent(null, true);
            Assert.True((child.position - new Vector3(12, 0, 0)).magnitude < 1e-4f);
        }

        [Fact]
        public void LifeCycleRunsInOrder()
        {
            Calls.Clear();
            var go = new GameObject("life");
            var probe = go.AddComponent<Probe>();
            EngineLoop.Step();
            UnityEngine.Object.Destroy(go);
            EngineLoop.Step();
            // AddComponent runs Awake and OnEnable at once; the first Step runs Start and Update,
            // and the second runs Update again before the deferred destroy calls OnDisable and
            // OnDestroy.
            Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "Update", "OnDisable", "OnDestroy" }, Calls);
            Assert.True(probe == null);
        }

        [Fact]
        public void JsonUtilityRoundTripsWithCallbacks()
        {
            var s = new Saved { a = 3, B = "bee", skipped = 9 };
            s.map["four"] = 0;
            var json = JsonUtility.ToJson(s);
            // Only a, the [SerializeField] private b and keys are written; skipped is
            // [NonSerialized], and map, a Dictionary, is left out.
            Assert.Equal("{\"a\":3,\"b\":\"bee\",\"keys\":[\"four\"]}", json);
            var back = JsonUtility.FromJson<Saved>(json);
            Assert.Equal(3, back.a);
            Assert.Equal("bee", back.B);
            // skipped comes back at its default 0, not 9.
            Assert.Equal(0, back.skipped);
            Assert.Equal(4, back.map["four"]);
        }
    }
}
