/*
 * Contracts for deserializers: a reader names its content type and turns text into an object of a
 * given type, and a provider picks one by content-type header.
 */
using System;
using System.IO;

namespace Midavex.Base.Pathfinding.Serialization.JsonFx
{
	#region Classes

	#endregion Classes

	public interface IDataReader
	{
		#region Properties

		string ContentType
		{
			get;
		}

		#endregion Properties

		#region Methods

		object Deserialize(
			TextReader input,
			System.Type data);

		#endregion Methods
	}

	public interface IDataReaderProvider
	{
		#region Methods

		IDataReader Find(string contentTypeHeader);

		#endregion Methods
	}
}
