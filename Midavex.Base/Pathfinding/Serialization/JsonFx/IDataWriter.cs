/*
 * Contracts for serializers: a writer reports its encoding, content type and file extension and
 * writes an object to a text stream. A provider returns a default writer or finds one by extension
 * or by accept and content-type headers.
 */
using System.IO;
using System.Text;

namespace Midavex.Base.Pathfinding.Serialization.JsonFx
{
	#region Classes

	#endregion Classes

	public interface IDataWriter
	{
		#region Properties

		Encoding ContentEncoding
		{
			get;
		}

		string ContentType
		{
			get;
		}

		string FileExtension
		{
			get;
		}

		#endregion Properties

		#region Methods

		void Serialize(
			TextWriter output, 
			object data);

		#endregion Methods
	}

	public interface IDataWriterProvider
	{
		#region Properties

		IDataWriter DefaultDataWriter
		{
			get;
		}

		#endregion Properties

		#region Methods

		IDataWriter Find(string extension);

		IDataWriter Find(
			string acceptHeader, 
			string contentTypeHeader);

		#endregion Methods
	}
}
