/*
 * Declares singleton repeat managers that differ only in the interval, in seconds, passed to
 * GenericRepeatManager: 1, 2, 5, 0.25 and 180.
 */
#region

using System;
using Zenject;

#endregion

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class EverySecondManager : GenericRepeatManager {
    public EverySecondManager() : base(1) {
    }
}

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class EverySecondSecondManager : GenericRepeatManager {
    public EverySecondSecondManager() : base(2) {
    }
}

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class EveryFifthSecondManager : GenericRepeatManager {
    public EveryFifthSecondManager() : base(5) {
    }
}

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class EveryQuarterSecondManager : GenericRepeatManager {
    public EveryQuarterSecondManager() : base(0.25f) {
    }
}

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class EveryThirdMinuteManager : GenericRepeatManager
{
    /// <summary>
    /// TicksPerMinute * 3 / TicksPerSecond is 600000000 * 3 / 10000000 = 180, computed in long
    /// arithmetic and then passed as a float interval of 180 seconds.
    /// </summary>
    public EveryThirdMinuteManager() : base(TimeSpan.TicksPerMinute * 3 / TimeSpan.TicksPerSecond) { }
}
