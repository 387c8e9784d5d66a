/*
 * Declares an empty internal class with no fields or methods.
 */
namespace Midavex.Impl
{
    using Base;

    class KGAssert
    {

    }
}
