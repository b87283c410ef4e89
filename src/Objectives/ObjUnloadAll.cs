namespace Objectives
{
    public class ObjUnloadAll : AbstractObjective
    {
        public override bool HasTarget()
        {
            return true;
        }

        public override UnityEngine.GameObject Target()
        {
            return ExtGameObject.Real<ShipCC>(ShipCC.instance)?.gameObject;
        }

        public override bool Done()
        {
            return loaded() == 0;
        }

        /// <summary>
        /// With no ship present the load is 0, so the objective reads as done and its text shows 0.
        /// </summary>
        private static int loaded()
        {
            if (ShipCC.instance == null)
            {
                return 0;
            }

            return ShipCC.instance.cargoHold.GetTotalLoad();
        }

        public override string TextGen()
        {
            return localization.Get("Objective.UnloadAll", loaded().ToString());
        }
    }
}
