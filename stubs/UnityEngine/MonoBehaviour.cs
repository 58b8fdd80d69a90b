// Stands in for the Unity engine: MonoBehaviour, with only what the project's files call.
using System.Collections;

namespace UnityEngine {
	public class MonoBehaviour {
		internal GameObject gameObject;

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}

		public void StartCoroutine( IEnumerator routine ) {
			Engine.StartCoroutine( routine );
		}
	}
}
