// Stands in for the Unity engine: WaitForSeconds and the inspector's TooltipAttribute.
using System;

namespace UnityEngine {
	public class WaitForSeconds {
		public readonly float seconds;

		public WaitForSeconds( float seconds ) {
			this.seconds = seconds;
		}
	}

	[AttributeUsage( AttributeTargets.Field )]
	public class TooltipAttribute : Attribute {
		public TooltipAttribute( string tooltip ) {
		}
	}
}
