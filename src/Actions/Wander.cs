using UnityEngine;

namespace Actions 
{

	[System.Serializable]
	public class Wander : Goto
	{
		/// <summary>
		/// Wandering moves at 0.3 of the normal Goto speed.
		/// </summary>
		protected override float SpeedFactor() { return 0.3f; }

		public Wander Init(Vector3 _target)
		{
			Init(_target, null, false, 0.9f, false, 300);
			return this;
		}

		public override string ToString()
		{
			return "Wander (" + this.target + "@rot"+this.targetRotation+")";
		}
	}
}
