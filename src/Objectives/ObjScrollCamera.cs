/*
 * Done once the camera target has been scrolled in all four directions. If no CameraTarget is
 * bound, the optional injection leaves it null and the objective is done at once.
 */
using JetBrains.Annotations;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: Scroll The Camera
    /// </summary>
    public class ObjScrollCamera : AbstractObjective
    {
        [InjectOptional]
        private CameraTarget cameraTarget;

        public override bool Done()
        {
            // && binds tighter than ||, so all four flags are needed only when a camera target
            // exists.
            return this.cameraTarget == null || this.cameraTarget.scrolledUp && this.cameraTarget.scrolledDown &&
                   this.cameraTarget.scrolledLeft && this.cameraTarget.scrolledRight;
        }
    }
}
