// Stands in for the Unity engine: GameObject, which creates and keeps its components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class GameObject {
		private readonly List<MonoBehaviour> _components = new List<MonoBehaviour>();

		public GameObject( string name, params Type[] components ) {
			foreach( Type type in components ) {
				MonoBehaviour component = (MonoBehaviour)Activator.CreateInstance( type );
				component.gameObject = this;
				_components.Add( component );
				Engine.Add( component );
			}
		}

		public T GetComponent<T>() {
			return _components.OfType<T>().FirstOrDefault();
		}
	}
}
