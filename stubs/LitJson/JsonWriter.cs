// Stand-in for LitJson's JsonWriter (the classes the app doesn't vendor). Writes compact JSON, checking the
// order of calls with the vendored Condition enum; characters outside printable ASCII are written as \uXXXX.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace LitJson
{
    /// <summary>
    /// This stub has no PrettyPrint, IndentValue, Validate, LowerCaseProperties or Reset, unlike
    /// LitJson's JsonWriter. Output is therefore always compact, the order checks can't be switched
    /// off, and a writer can't be reused after a complete value.
    /// </summary>
    public class JsonWriter
    {
        sealed class Context { public bool InArray, InObject, ExpectingValue; public int Count; }

        static readonly NumberFormatInfo NumberFormat = NumberFormatInfo.InvariantInfo;
        readonly TextWriter writer;
        readonly Stack<Context> contexts = new Stack<Context>();
        Context context = new Context();
        bool hasReachedEnd;

        public JsonWriter() : this(new StringBuilder()) { }
        public JsonWriter(StringBuilder sb) : this(new StringWriter(sb, CultureInfo.InvariantCulture)) { }
        public JsonWriter(TextWriter writer) { this.writer = writer ?? throw new ArgumentNullException(nameof(writer)); }

        public override string ToString() => writer.ToString();

        void DoValidation(Condition cond)
        {
            if (!context.ExpectingValue) context.Count++;
            switch (cond)
            {
                case Condition.InArray:
                    if (!context.InArray) throw new JsonException("Can't close an array here");
                    break;
                case Condition.InObject:
                    if (!context.InObject || context.ExpectingValue) throw new JsonException("Can't close an object here");
                    break;
                case Condition.NotAProperty:
                    if (context.InObject && !context.ExpectingValue) throw new JsonException("Expected a property");
                    break;
                case Condition.Property:
                    if (!context.InObject || context.ExpectingValue) throw new JsonException("Can't add a property here");
                    break;
                case Condition.Value:
                    if (!context.InArray && (!context.InObject || !context.ExpectingValue))
                        throw new JsonException("Can't add a value here");
                    break;
            }
        }

        void PutValueStart()
        {
            if (hasReachedEnd) throw new JsonException("A complete JSON symbol has already been written");
            if (context.InArray && context.Count > 1) writer.Write(',');
        }

        void EndValue()
        {
            context.ExpectingValue = false;
            if (contexts.Count == 0) hasReachedEnd = true;
        }

        void WriteScalar(string raw)
        {
            if (contexts.Count > 0) DoValidation(Condition.Value);
            PutValueStart();
            writer.Write(raw);
            EndValue();
        }

        void PutString(string s)
        {
            writer.Write('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\n': writer.Write("\\n"); break;
                    case '\r': writer.Write("\\r"); break;
                    case '\t': writer.Write("\\t"); break;
                    case '"': writer.Write("\\\""); break;
                    case '\\': writer.Write("\\\\"); break;
                    case '\f': writer.Write("\\f"); break;
                    case '\b': writer.Write("\\b"); break;
                    default:
                        if (c >= 32 && c <= 126) writer.Write(c);
                        else writer.Write("\\u" + ((int)c).ToString("X4"));
                        break;
                }
            }
            writer.Write('"');
        }

        public void Write(bool boolean) => WriteScalar(boolean ? "true" : "false");
        public void Write(int number) => WriteScalar(number.ToString(NumberFormat));
        public void Write(long number) => WriteScalar(number.ToString(NumberFormat));
        public void Write(ulong number) => WriteScalar(number.ToString(NumberFormat));
        public void Write(decimal number) => WriteScalar(number.ToString(NumberFormat));
        public void Write(float number) => WriteScalar(Real(number.ToString("R", NumberFormat)));
        public void Write(double number) => WriteScalar(Real(number.ToString("R", NumberFormat)));

        static string Real(string s) => s.IndexOf('.') < 0 && s.IndexOf('E') < 0 && s.IndexOf('N') < 0 && s.IndexOf('I') < 0 ? s + ".0" : s;

        public void Write(string str)
        {
            if (contexts.Count > 0) DoValidation(Condition.Value);
            PutValueStart();
            if (str == null) writer.Write("null"); else PutString(str);
            EndValue();
        }

        public void WritePropertyName(string propertyName)
        {
            DoValidation(Condition.Property);
            if (context.Count > 1) writer.Write(',');
            PutString(propertyName ?? "");
            writer.Write(':');
            context.ExpectingValue = true;
        }

        public void WriteArrayStart() => Open('[', true);
        public void WriteObjectStart() => Open('{', false);
        public void WriteArrayEnd() => Close(']', Condition.InArray);
        public void WriteObjectEnd() => Close('}', Condition.InObject);

        void Open(char c, bool array)
        {
            if (contexts.Count > 0) DoValidation(Condition.NotAProperty);
            PutValueStart();
            writer.Write(c);
            contexts.Push(context);
            context = new Context { InArray = array, InObject = !array };
        }

        void Close(char c, Condition cond)
        {
            if (contexts.Count == 0) throw new JsonException("Can't close here: nothing is open");
            DoValidation(cond);
            writer.Write(c);
            context = contexts.Pop();
            EndValue();
        }
    }
}
