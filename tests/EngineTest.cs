using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The tests share static state (SDK events, PlayerPrefs, the console), so they run one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Tests {
	/// <summary>
	/// Starts each test from a new scene and empty PlayerPrefs, and reads what it logs.
	/// </summary>
	public abstract class EngineTest : IDisposable {
		private readonly TextWriter _standardOutput = Console.Out;
		private readonly StringWriter _output = new StringWriter();

		protected EngineTest() {
			Engine.Reset();
			PlayerPrefs.DeleteAll();
			Console.SetOut( _output );
		}

		protected int Logged( string text ) {
			return _output.ToString().Split( '\n' ).Count( line => line.Contains( text ) );
		}

		public virtual void Dispose() {
			Console.SetOut( _standardOutput );
		}
	}
}
