// Stand-in for LitJson's JsonReader and JsonToken: reads JSON text token by token (Read/Token/Value).
// Like LitJson it accepts // and /* */ comments and single-quoted strings. Numbers come as Int, Long or Double.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LitJson
{
    public enum JsonToken { None, ObjectStart, PropertyName, ObjectEnd, ArrayStart, ArrayEnd, Int, Long, Double, String, Boolean, Null }

    /// <summary>
    /// Only a string constructor and Token/Value are offered here. LitJson's JsonReader also reads
    /// from a TextReader and has AllowComments, AllowSingleQuotedStrings, SkipNonMembers,
    /// EndOfInput and EndOfJson, none of which exist in this stub.
    /// </summary>
    public class JsonReader
    {
        readonly string text;
        int pos;
        // per open container: true = object. 'expectKey' is true when the next string of an object is a property name.
        readonly Stack<bool> stack = new Stack<bool>();
        bool expectKey, needComma, ended;

        public JsonToken Token { get; private set; }
        public object Value { get; private set; }

        public JsonReader(string json_text) { text = json_text ?? throw new ArgumentNullException(nameof(json_text)); }

        JsonException Error(string what) => new JsonException($"Invalid JSON at position {pos}: {what}");

        void SkipSpace()
        {
            while (pos < text.Length)
            {
                char c = text[pos];
                if (char.IsWhiteSpace(c) || c == '\uFEFF') { pos++; continue; }
                if (c == '/' && pos + 1 < text.Length && text[pos + 1] == '/')
                {
                    while (pos < text.Length && text[pos] != '\n') pos++;
                    continue;
                }
                if (c == '/' && pos + 1 < text.Length && text[pos + 1] == '*')
                {
                    int end = text.IndexOf("*/", pos + 2, StringComparison.Ordinal);
                    if (end < 0) throw Error("unterminated comment");
                    pos = end + 2; continue;
                }
                break;
            }
        }

        public bool Read()
        {
            if (ended) return false;
            SkipSpace();
            if (pos >= text.Length)
            {
                if (stack.Count > 0 || Token == JsonToken.None) throw Error("unexpected end of input");
                ended = true; return false;
            }
            if (stack.Count == 0 && Token != JsonToken.None && Token != JsonToken.PropertyName) { ended = true; return false; }

            char c = text[pos];
            bool inObject = stack.Count > 0 && stack.Peek();
            if (c == '}' || c == ']')
            {
                if (stack.Count == 0 || stack.Peek() != (c == '}')) throw Error("unexpected '" + c + "'");
                if (Token == JsonToken.PropertyName) throw Error("missing value");
                pos++; stack.Pop();
                Set(c == '}' ? JsonToken.ObjectEnd : JsonToken.ArrayEnd, null);
                AfterValue();
                return true;
            }
            if (needComma)
            {
                if (c != ',') throw Error("expected ','");
                pos++; SkipSpace();
                needComma = false;
                if (pos >= text.Length) throw Error("unexpected end of input");
                c = text[pos];
            }
            if (inObject && expectKey)
            {
                if (c != '"' && c != '\'') throw Error("expected a property name");
                string name = ReadString();
                SkipSpace();
                if (pos >= text.Length || text[pos] != ':') throw Error("expected ':'");
                pos++;
                expectKey = false;
                Set(JsonToken.PropertyName, name);
                return true;
            }
            switch (c)
            {
                case '{': pos++; stack.Push(true); expectKey = true; needComma = false; Set(JsonToken.ObjectStart, null); return true;
                case '[': pos++; stack.Push(false); needComma = false; Set(JsonToken.ArrayStart, null); return true;
                case '"': case '\'': Set(JsonToken.String, ReadString()); break;
                default:
                    if (Word("true")) Set(JsonToken.Boolean, true);
                    else if (Word("false")) Set(JsonToken.Boolean, false);
                    else if (Word("null")) Set(JsonToken.Null, null);
                    else if (c == '-' || char.IsDigit(c)) ReadNumber();
                    else throw Error("unexpected '" + c + "'");
                    break;
            }
            AfterValue();
            return true;
        }

        void Set(JsonToken t, object v) { Token = t; Value = v; }

        void AfterValue()
        {
            if (stack.Count == 0) return;
            needComma = true;
            if (stack.Peek()) expectKey = true;
        }

        bool Word(string w)
        {
            if (string.CompareOrdinal(text, pos, w, 0, w.Length) != 0) return false;
            pos += w.Length; return true;
        }

        void ReadNumber()
        {
            int start = pos;
            if (text[pos] == '-') pos++;
            while (pos < text.Length && (char.IsDigit(text[pos]) || ".eE+-".IndexOf(text[pos]) >= 0)) pos++;
            string s = text.Substring(start, pos - start);
            if (s.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
            {
                if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) { Set(JsonToken.Int, i); return; }
                if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) { Set(JsonToken.Long, l); return; }
            }
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) throw Error("bad number '" + s + "'");
            Set(JsonToken.Double, d);
        }

        string ReadString()
        {
            char quote = text[pos++];
            var sb = new StringBuilder();
            while (true)
            {
                if (pos >= text.Length) throw Error("unterminated string");
                char c = text[pos++];
                if (c == quote) return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (pos >= text.Length) throw Error("unterminated string");
                char e = text[pos++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (pos + 4 > text.Length || !int.TryParse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int u))
                            throw Error("bad \\u escape");
                        sb.Append((char)u); pos += 4; break;
                    // Any other escaped character is kept as itself here, so an unknown escape
                    // such as a backslash before a letter passes silently. LitJson's lexer accepts
                    // only the quote, slash, backslash and b, f, n, r, t, u escapes and rejects
                    // the rest.
                    default: sb.Append(e); break;
                }
            }
        }
    }
}
