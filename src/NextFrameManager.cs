/*
 * Puts actions off by a set number of frames. Register queues an action into nextFrame, and every
 * interval-th Update runs thisFrame and then moves nextFrame into it. An action therefore runs on
 * the second tick after it is registered. The three singleton variants tick every 1, 2 or 5
 * frames.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class NextFrameManager : AbstractNextFrameManager {
    public override int interval => 1;
}

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class NextFrameManager2 : AbstractNextFrameManager {
    public override int interval => 2;
}

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class NextFrameManager5 : AbstractNextFrameManager {
    public override int interval => 5;
}
public abstract class AbstractNextFrameManager : MonoBehaviour {
    public virtual int interval => 1;

    [NotNull] private readonly List<Action> thisFrame = new List<Action>();
    [NotNull] private readonly List<Action> nextFrame = new List<Action>();
    private int frame;


    public void Register([NotNull] Action action) {
        if (action == null) throw new ArgumentNullException(nameof(action));
        nextFrame.Add(action);
    }

    private void Update() {
        frame++;
        // With interval 2, an action registered before the tick at frame 4 is moved at frame 4 and
        // run at frame 6.
        if (frame % interval == 0) {
            // Actions registered while these run go into nextFrame, so this list is not changed
            // during the loop.
            foreach (var action in thisFrame) {
                action();
            }

            thisFrame.Clear();
            thisFrame.AddRange(nextFrame);
            nextFrame.Clear();
        }
    }
}
