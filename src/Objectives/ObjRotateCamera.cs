/*
 * Done once any live CameraRotationSync instance has rotated, or at once when no instances exist.
 */
using System.Linq;

namespace Objectives
{
    /// <summary>
    ///     Objective: Rotate The Camera
    /// </summary>
    public class ObjRotateCamera : AbstractObjective
    {
        public override bool Done()
        {
            return !CameraRotationSync.instances.Any() || CameraRotationSync.instances.Any(i => i != null
                   && i.HasRotated);
        }
    }
}
