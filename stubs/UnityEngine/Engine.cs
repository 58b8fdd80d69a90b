// Stands in for the Unity engine's own loop: engine time moves on frame by frame, each frame calls
// Update() on the live behaviours, then resumes the coroutines whose wait is over; the application
// pause message reaches each behaviour that declares OnApplicationPause(bool). The example and the
// tests call it in Unity's place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		private const long FrameMilliseconds = 20;
		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		private static readonly List<KeyValuePair<IEnumerator, long>> _coroutines = new List<KeyValuePair<IEnumerator, long>>();
		private static long _time;

		/// <summary>
		/// Drops every behaviour and coroutine, as a new scene would; tests start with it.
		/// </summary>
		public static void Reset() {
			_behaviours.Clear();
			_coroutines.Clear();
			_time = 0;
		}

		public static void Advance( float seconds ) {
			for( long end = _time + (long)Math.Round( seconds * 1000 ); _time < end; ) {
				_time += FrameMilliseconds;
				foreach( MonoBehaviour behaviour in _behaviours.ToArray() ) {
					Call( behaviour, "Update" );
				}
				foreach( KeyValuePair<IEnumerator, long> coroutine in _coroutines.ToArray() ) {
					if( _time >= coroutine.Value ) {
						_coroutines.Remove( coroutine );
						Resume( coroutine.Key );
					}
				}
			}
		}

		public static void SendApplicationPause( bool isPaused ) {
			foreach( MonoBehaviour behaviour in _behaviours.ToArray() ) {
				Call( behaviour, "OnApplicationPause", isPaused );
			}
		}

		internal static void Add( MonoBehaviour behaviour ) {
			_behaviours.Add( behaviour );
		}

		/// <summary>
		/// Runs the coroutine at once up to its first yield, as Unity does.
		/// </summary>
		internal static void StartCoroutine( IEnumerator routine ) {
			Resume( routine );
		}

		private static void Resume( IEnumerator routine ) {
			if( routine.MoveNext() ) {
				WaitForSeconds wait = routine.Current as WaitForSeconds;
				long waitMilliseconds = wait == null ? 0 : (long)Math.Round( wait.seconds * 1000 );
				_coroutines.Add( new KeyValuePair<IEnumerator, long>( routine, _time + waitMilliseconds ) );
			}
		}

		private static void Call( MonoBehaviour behaviour, string message, params object[] arguments ) {
			Type[] types = arguments.Select( argument => argument.GetType() ).ToArray();
			MethodInfo method = behaviour.GetType().GetMethod( message, AnyInstance, null, types, null );
			if( method != null ) {
				method.Invoke( behaviour, arguments );
			}
		}
	}
}
