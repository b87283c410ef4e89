/*
 * Eases a value between two endpoints over a set time: callers advance time each frame and read
 * progress shaped by a curve that starts and ends slowly.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public abstract class AbstractInterpolatedCurve<T> {
    [SerializeField] protected T from;
    [SerializeField] protected T to;
    [SerializeField] private float totaltime;
    [SerializeField] private float time;
    [SerializeField, NotNull] private AnimationCurve curve;
    [SerializeField] private float acc = 0.2f;
    protected AbstractInterpolatedCurve(
        [NotNull] T from,
        [NotNull] T to,
        float totaltime
    ) {
        this.from = from;
        this.to = to;
        this.totaltime = totaltime;
        // The field initializer runs before this body, so acc is 0.2 and the keys are (0,0),
        // (0.2,0.1), (0.8,0.9) and (1,1), which makes the middle steeper than the ends.
        curve = new AnimationCurve();
        curve.AddKey(0f, 0f);
        curve.AddKey(acc, acc / 2f);
        curve.AddKey(1f - acc, 1f - (acc / 2f));
        curve.AddKey(1f, 1f);
    }
    public bool Finished() => time >= totaltime;
    public void MoveOneFrameForward() => time += Time.deltaTime;
    /// <summary>
    /// Clamps the time ratio to 0..1, so once time passes totaltime the result stays at the last
    /// key, 1.
    /// </summary>
    public float GetProgress() => GetProgress(Mathf.Clamp01(time / totaltime));
    private float GetProgress(float ntime) => curve.Evaluate(ntime);
}
