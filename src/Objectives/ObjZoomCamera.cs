using Zenject;

namespace Objectives
{
    public class ObjZoomCamera : AbstractObjective
    {
        [InjectOptional]
        private CameraController cameraController;

        public override bool Done()
        {
            // Without a camera controller the objective passes at once.
            return cameraController == null || (cameraController.zoomedIn && cameraController.zoomedOut);
        }
    }
}
