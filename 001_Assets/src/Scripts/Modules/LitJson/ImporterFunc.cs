/*
 * Delegates that turn an input value into another object; the generic form is typed at both ends.
 */
namespace LitJson
{
    internal delegate object ImporterFunc(object input);

    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);
}
