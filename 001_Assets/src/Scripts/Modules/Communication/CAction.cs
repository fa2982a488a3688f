/*
 * Two-argument delegate that returns a byte array and is contravariant in both argument types.
 */
namespace Modules.Communication
{
    public delegate byte[] CAction<in T1, in T2>(T1 arg1, T2 arg2);
}
