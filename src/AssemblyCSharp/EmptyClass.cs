/*
 * Declares an empty class with no members in this namespace.
 */
namespace AssemblyCSharp
{
    public class EmptyClass
    {
    }
}
