/*
 * Lets a type read and write its own JSON through JsonReader and JsonWriter.
 */
namespace Midavex.Base.Pathfinding.Serialization.JsonFx
{
	public interface IJsonSerializable
	{
		void ReadJson(JsonReader reader);

		void WriteJson(JsonWriter writer);
	}
}
