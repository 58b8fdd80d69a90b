// Stands in for the Supersonic ad SDK: its configuration, with only what the project's files call.
using UnityEngine;

public class SupersonicConfig {
	public static readonly SupersonicConfig Instance = new SupersonicConfig();

	public void setClientSideCallbacks( bool status ) {
		Debug.Log( "SupersonicConfig: setClientSideCallbacks " + status );
	}
}
