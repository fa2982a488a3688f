// Stand-in for LitJson's JsonException (errors of the mapper, reader and writer).
using System;

namespace LitJson
{
    public class JsonException : ApplicationException
    {
        public JsonException(string message) : base(message) { }
        public JsonException(string message, Exception innerException) : base(message, innerException) { }
    }
}
