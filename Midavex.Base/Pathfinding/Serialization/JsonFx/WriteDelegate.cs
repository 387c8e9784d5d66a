namespace Midavex.Base.Pathfinding.Serialization.JsonFx
{
	/// <summary>
	/// Encapsulates a method responsible for translating a strongly-typed
	/// object instance into primitive values which can be serialized properly.
	/// </summary>
	/// <typeparam name="T">the type to be translated</typeparam>
	/// <remarks>
	/// This methodology is preferred over an event-driven pattern because
	/// it does not require pre-scanning the visual tree and then handling
	/// events or attempting to implement the interfaces per arbitrary type.
	/// Those approaches are more limited and much more complex than this is.
	/// </remarks>
	public delegate void WriteDelegate<T>(JsonWriter writer, T value);
}
