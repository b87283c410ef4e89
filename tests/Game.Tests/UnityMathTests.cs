/*
 * Pins down the Unity rotation, Euler-angle and vector-equality behaviour the game builds on,
 * mostly by comparing an expected vector with the computed one within a small tolerance.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Unity's conventions the game relies on (left-handed, Y up, Euler applied Z, X, then Y, degrees).
    public class UnityMathTests
    {
        /// <summary>
        /// Vectors less than 0.001 apart count as equal, and the failure message prints both.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) =>
            Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

        [Fact]
        public void EulerRotatesVectorsTheUnityWay()
        {
            Near(Vector3.right, Quaternion.Euler(0, 90, 0) * Vector3.forward);  // yaw +90: forward turns right
            Near(Vector3.down, Quaternion.Euler(90, 0, 0) * Vector3.forward);   // pitch +90: forward turns down
            Near(Vector3.up, Quaternion.Euler(0, 0, 90) * Vector3.right);       // roll +90: right turns up
            // Z first, then X, then Y
            Near(Quaternion.Euler(0, 30, 0) * (Quaternion.Euler(20, 0, 0) * (Quaternion.Euler(0, 0, 10) * Vector3.one)),
                 Quaternion.Euler(20, 30, 10) * Vector3.one);
        }

        [Fact]
        public void LookRotationPointsForwardAndKeepsUp()
        {
            Vector3 dir = new Vector3(1, -1, 2).normalized;
            Quaternion q = Quaternion.LookRotation(dir, Vector3.up);
            Near(dir, q * Vector3.forward);
            // Keeping up means the right axis stays level (zero y) and the up axis still points
            // upward.
            Assert.True(Mathf.Abs((q * Vector3.right).y) < 1e-4f);
            Assert.True((q * Vector3.up).y > 0f);
            // Looking along (1,0,1) is halfway between forward (+z) and right (+x), so the result
            // is yaw 45 with no pitch or roll.
            Near(new Vector3(0, 45, 0), Quaternion.LookRotation(new Vector3(1, 0, 1), Vector3.up).eulerAngles);
        }

        [Fact]
        public void EulerAnglesRoundTripInZeroTo360()
        {
            Near(new Vector3(30, 40, 50), Quaternion.Euler(30, 40, 50).eulerAngles);
            // Negative angles come back wrapped into 0 to 360: -30 becomes 330, -90 becomes 270
            // and -50 becomes 310.
            Near(new Vector3(330, 270, 310), Quaternion.Euler(-30, -90, -50).eulerAngles);
            Near(new Vector3(0, 180, 0), Quaternion.Euler(0, 180, 0).eulerAngles);
        }

        [Fact]
        public void Vector3EqualityUsesUnityTolerance()
        {
            // Unity's == accepts a tiny difference: 0.000001 in z still compares equal, while
            // 0.001 does not.
            Assert.True(new Vector3(1, 2, 3) == new Vector3(1, 2, 3.000001f));
            Assert.True(new Vector3(1, 2, 3) != new Vector3(1, 2, 3.001f));
        }
    }
}
