/*
 * Kinds of JSON tokens, including non-standard NaN, infinities, Undefined and unquoted names.
 */
namespace Midavex.Base.Pathfinding.Serialization.JsonFx
{
	internal enum JsonToken
	{
		End, 
		Undefined, 
		Null, 
		False, 
		True, 
		NaN, 
		PositiveInfinity, 
		NegativeInfinity, 
		Number, 
		String, 
		ArrayStart, 
		ArrayEnd, 
		ObjectStart, 
		ObjectEnd, 
		NameDelim, 
		ValueDelim, 
		UnquotedName
	}
}
