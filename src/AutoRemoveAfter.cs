/*
 * Destroys its own GameObject once `time` seconds have passed since Start.
 */
using UnityEngine;

public class AutoRemoveAfter : MonoBehaviour {
	public int time = 5;

	float deleteTime;

	void Start() {
		deleteTime = Time.time + time;
	}

	void Update() {
		if(Time.time > deleteTime) {
			Destroy(gameObject);
		}
	}
}
