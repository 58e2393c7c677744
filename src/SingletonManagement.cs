/*
 * Keeps one process-wide table that maps each singleton type to its instantiation state.
 */
using System;
using System.Collections;


namespace Torrimex.Navsuite.SingletonManagement
{
	public enum InstantiationState
	{
		NON_LAZY,
		INITIALISED,
		DISPOSED,
	}

	/// <summary>Records the instantiation state of each singleton type.</summary>
	public static class SingletonRegistry
	{
		static Hashtable _States = new Hashtable();

		/// <summary>
		/// Indexer assignment adds or overwrites, so each type keeps only its latest state.
		/// </summary>
		public static void SetInstantiationState(Type type, InstantiationState state) { _States[type] = state; }
	}
}
