/*
 * Objective that completes as soon as the player settings have debug mode switched on.
 */
using JetBrains.Annotations;
using Zenject;

namespace Objectives {
    public class ObjActivateDebugMode : AbstractObjective {
        [Inject] [NotNull] private PlayerSettings settings;

        public override bool Done() {
            return settings.Debug;
        }
    }
}
