/*
 * Property bag keyed by name, with typed getters that each take a default value and an indexer
 * that reads and writes plain objects.
 */
using System;


namespace RaldaRix.Admin {
	public interface ITaskProperties {
		Int32 GetPropertyAsInt32( String sPropertyName, Int32 iDefault );
		String GetPropertyAsString( String sPropertyName, String sDefault );
		T GetPropertyAsType<T>( String sPropertyName, T oDefault );

		object this[String sPropertyName] { get; set; }
	}
}
