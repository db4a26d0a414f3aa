// Stand-in for MiniJSON (namespace MiniJSONSS): JSON text to and from dictionaries, lists, strings, numbers, bools and null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSONSS
{
    public static class Json
    {
        static readonly CultureInfo CI = CultureInfo.InvariantCulture;

        /// <summary>Objects give Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, integers long, other
        /// numbers double; malformed text gives null.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            var p = new Parser { s = json };
            try
            {
                object v = p.Value();
                p.SkipWs();
                // Text left after the first value makes the whole result null here, whereas
                // MiniJSON returns the first value and ignores the rest.
                return p.i == json.Length ? v : null;
            }
            catch (FormatException) { return null; }
        }

        class Parser
        {
            public string s;
            public int i;

            public void SkipWs() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
            char Next() => i < s.Length ? s[i++] : throw new FormatException();
            void Expect(char c) { SkipWs(); if (Next() != c) throw new FormatException(); }
            bool Take(char c) { SkipWs(); if (i < s.Length && s[i] == c) { i++; return true; } return false; }

            object Word(string w, object v)
            {
                if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) throw new FormatException();
                i += w.Length;
                return v;
            }

            public object Value()
            {
                SkipWs();
                char c = i < s.Length ? s[i] : ' ';
                switch (c)
                {
                    case '{':
                        i++;
                        var d = new Dictionary<string, object>();
                        if (Take('}')) return d;
                        do
                        {
                            Expect('"');
                            string k = Str();
                            Expect(':');
                            d[k] = Value();
                        } while (Take(','));
                        Expect('}');
                        return d;
                    case '[':
                        i++;
                        var l = new List<object>();
                        if (Take(']')) return l;
                        do l.Add(Value()); while (Take(','));
                        Expect(']');
                        return l;
                    case '"': i++; return Str();
                    case 't': return Word("true", true);
                    case 'f': return Word("false", false);
                    case 'n': return Word("null", null);
                }
                int start = i;
                while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
                string n = s.Substring(start, i - start);
                if (n.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(n, NumberStyles.AllowLeadingSign, CI, out long lv)) return lv;
                if (double.TryParse(n, NumberStyles.Float, CI, out double dv)) return dv;
                throw new FormatException();
            }

            string Str()
            {
                var sb = new StringBuilder();
                for (char c = Next(); c != '"'; c = Next())
                {
                    if (c == '\\')
                    {
                        c = Next();
                        switch (c)
                        {
                            case 'b': c = '\b'; break;
                            case 'f': c = '\f'; break;
                            case 'n': c = '\n'; break;
                            case 'r': c = '\r'; break;
                            case 't': c = '\t'; break;
                            case 'u':
                                if (i + 4 > s.Length || !ushort.TryParse(s.Substring(i, 4), NumberStyles.HexNumber, CI, out ushort u)) throw new FormatException();
                                c = (char)u;
                                i += 4;
                                break;
                        }
                    }
                    sb.Append(c);
                }
                return sb.ToString();
            }
        }

        /// <summary>Writes dictionaries, lists and arrays, strings, numbers (invariant culture), bools, null,
        /// enums as numbers and anything else as its ToString in quotes.</summary>
        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); break;
                case string s: Quote(sb, s); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                // Enums are written as numbers here; MiniJSON writes a value it has no case for,
                // an enum included, as its quoted ToString.
                case Enum e: sb.Append(Convert.ToInt64(e, CI)); break;
                case float f: sb.Append(Real(f.ToString("R", CI), f)); break;
                case double d: sb.Append(Real(d.ToString("R", CI), d)); break;
                case sbyte or byte or short or ushort or int or uint or long or ulong or decimal: sb.Append(((IFormattable)v).ToString(null, CI)); break;
                case IDictionary dict:
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry en in dict)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Quote(sb, en.Key.ToString());
                        sb.Append(':');
                        Write(sb, en.Value);
                    }
                    sb.Append('}');
                    break;
                case IList list:
                    sb.Append('[');
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        Write(sb, list[i]);
                    }
                    sb.Append(']');
                    break;
                default: Quote(sb, v.ToString()); break;
            }
        }

        /// <summary>The shortest round-trip text, written out without an exponent where a decimal can hold it.</summary>
        static string Real(string r, double d)
        {
            // Round-trip text with an exponent, such as 1E+20, is rewritten as a plain decimal
            // here, while MiniJSON writes the "R" text with its exponent as it is.
            if (r.IndexOf('E') < 0 || Math.Abs(d) > 7e28 || Math.Abs(d) < 1e-27) return r;
            return decimal.Parse(r, NumberStyles.Float, CI).ToString(CI);
        }

        static void Quote(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4", CI));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
