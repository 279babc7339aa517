// Stand-in for the Facebook SDK's Facebook.MiniJSON namespace (plug-in compiled into
// Assembly-CSharp). src imports it (MainPage.cs); FB.cs writes its answers with it.
// Json.Deserialize reads JSON text into Dictionary<string, object>, List<object>, long, double,
// string, bool and null; it returns null for text that is not valid JSON.
// Json.Serialize writes those types (and any IDictionary / IEnumerable / number) back as JSON.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        /// <summary>Parses JSON text; returns null if the text is null or not valid JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            Parser parser = new Parser(json);
            try
            {
                parser.skipSpace();
                object value = parser.readValue();
                parser.skipSpace();
                if (!parser.atEnd())
                {
                    return null;
                }
                return value;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>Writes a value as JSON text.</summary>
        public static string Serialize(object obj)
        {
            StringBuilder sb = new StringBuilder();
            writeValue(sb, obj);
            return sb.ToString();
        }

        private sealed class Parser
        {
            private readonly string m_strJson;
            private int m_iPos;

            public Parser(string json)
            {
                this.m_strJson = json;
                this.m_iPos = 0;
            }

            public bool atEnd()
            {
                return this.m_iPos >= this.m_strJson.Length;
            }

            public void skipSpace()
            {
                while (this.m_iPos < this.m_strJson.Length)
                {
                    char c = this.m_strJson[this.m_iPos];
                    if (c == ' ' || c == '\t' || c == '\n' || c == '\r')
                    {
                        this.m_iPos++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            private char peek()
            {
                if (this.atEnd())
                {
                    throw new FormatException("unexpected end of JSON");
                }
                return this.m_strJson[this.m_iPos];
            }

            private void expect(char c)
            {
                if (this.peek() != c)
                {
                    throw new FormatException("expected '" + c + "' at " + this.m_iPos);
                }
                this.m_iPos++;
            }

            private void expectWord(string word)
            {
                if (string.CompareOrdinal(this.m_strJson, this.m_iPos, word, 0, word.Length) != 0)
                {
                    throw new FormatException("expected " + word + " at " + this.m_iPos);
                }
                this.m_iPos += word.Length;
            }

            public object readValue()
            {
                char c = this.peek();
                switch (c)
                {
                    case '{':
                        return this.readObject();
                    case '[':
                        return this.readArray();
                    case '"':
                        return this.readString();
                    case 't':
                        this.expectWord("true");
                        return true;
                    case 'f':
                        this.expectWord("false");
                        return false;
                    case 'n':
                        this.expectWord("null");
                        return null;
                    default:
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return this.readNumber();
                        }
                        throw new FormatException("unexpected '" + c + "' at " + this.m_iPos);
                }
            }

            private Dictionary<string, object> readObject()
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                this.expect('{');
                this.skipSpace();
                if (this.peek() == '}')
                {
                    this.m_iPos++;
                    return dic;
                }
                while (true)
                {
                    this.skipSpace();
                    string key = this.readString();
                    this.skipSpace();
                    this.expect(':');
                    this.skipSpace();
                    dic[key] = this.readValue();
                    this.skipSpace();
                    char c = this.peek();
                    this.m_iPos++;
                    if (c == '}')
                    {
                        return dic;
                    }
                    if (c != ',')
                    {
                        throw new FormatException("expected ',' or '}' at " + (this.m_iPos - 1));
                    }
                }
            }

            private List<object> readArray()
            {
                List<object> list = new List<object>();
                this.expect('[');
                this.skipSpace();
                if (this.peek() == ']')
                {
                    this.m_iPos++;
                    return list;
                }
                while (true)
                {
                    this.skipSpace();
                    list.Add(this.readValue());
                    this.skipSpace();
                    char c = this.peek();
                    this.m_iPos++;
                    if (c == ']')
                    {
                        return list;
                    }
                    if (c != ',')
                    {
                        throw new FormatException("expected ',' or ']' at " + (this.m_iPos - 1));
                    }
                }
            }

            private string readString()
            {
                this.expect('"');
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    char c = this.peek();
                    this.m_iPos++;
                    if (c == '"')
                    {
                        return sb.ToString();
                    }
                    if (c < ' ')
                    {
                        throw new FormatException("control character in string at " + (this.m_iPos - 1));
                    }
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    char e = this.peek();
                    this.m_iPos++;
                    switch (e)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case '/': sb.Append('/'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            if (this.m_iPos + 4 > this.m_strJson.Length)
                            {
                                throw new FormatException("short \\u escape");
                            }
                            int code;
                            if (!int.TryParse(this.m_strJson.Substring(this.m_iPos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            {
                                throw new FormatException("bad \\u escape at " + this.m_iPos);
                            }
                            sb.Append((char)code);
                            this.m_iPos += 4;
                            break;
                        default:
                            throw new FormatException("bad escape '\\" + e + "'");
                    }
                }
            }

            private object readNumber()
            {
                int iStart = this.m_iPos;
                bool bFloat = false;
                if (this.peek() == '-')
                {
                    this.m_iPos++;
                }
                this.readDigits();
                if (!this.atEnd() && this.m_strJson[this.m_iPos] == '.')
                {
                    bFloat = true;
                    this.m_iPos++;
                    this.readDigits();
                }
                if (!this.atEnd() && (this.m_strJson[this.m_iPos] == 'e' || this.m_strJson[this.m_iPos] == 'E'))
                {
                    bFloat = true;
                    this.m_iPos++;
                    if (!this.atEnd() && (this.m_strJson[this.m_iPos] == '+' || this.m_strJson[this.m_iPos] == '-'))
                    {
                        this.m_iPos++;
                    }
                    this.readDigits();
                }
                string strNum = this.m_strJson.Substring(iStart, this.m_iPos - iStart);
                if (!bFloat)
                {
                    long lValue;
                    if (long.TryParse(strNum, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out lValue))
                    {
                        return lValue;
                    }
                }
                return double.Parse(strNum, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            private void readDigits()
            {
                int iStart = this.m_iPos;
                while (!this.atEnd() && this.m_strJson[this.m_iPos] >= '0' && this.m_strJson[this.m_iPos] <= '9')
                {
                    this.m_iPos++;
                }
                if (this.m_iPos == iStart)
                {
                    throw new FormatException("digit expected at " + this.m_iPos);
                }
            }
        }

        private static void writeValue(StringBuilder sb, object value)
        {
            if (value == null)
            {
                sb.Append("null");
            }
            else if (value is string)
            {
                writeString(sb, (string)value);
            }
            else if (value is bool)
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (value is char)
            {
                writeString(sb, value.ToString());
            }
            else if (value is Enum)
            {
                writeString(sb, value.ToString());
            }
            else if (value is float || value is double || value is decimal)
            {
                double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (double.IsNaN(d) || double.IsInfinity(d))
                {
                    sb.Append("null");
                }
                else if (value is decimal)
                {
                    sb.Append(((decimal)value).ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
                }
            }
            else if (value is sbyte || value is byte || value is short || value is ushort
                || value is int || value is uint || value is long || value is ulong)
            {
                sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary)
            {
                IDictionary dic = (IDictionary)value;
                sb.Append('{');
                bool bFirst = true;
                foreach (DictionaryEntry entry in dic)
                {
                    if (!bFirst)
                    {
                        sb.Append(',');
                    }
                    bFirst = false;
                    writeString(sb, Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    sb.Append(':');
                    writeValue(sb, entry.Value);
                }
                sb.Append('}');
            }
            else if (value is IEnumerable<KeyValuePair<string, object>>)
            {
                sb.Append('{');
                bool bFirst = true;
                foreach (KeyValuePair<string, object> entry in (IEnumerable<KeyValuePair<string, object>>)value)
                {
                    if (!bFirst)
                    {
                        sb.Append(',');
                    }
                    bFirst = false;
                    writeString(sb, entry.Key);
                    sb.Append(':');
                    writeValue(sb, entry.Value);
                }
                sb.Append('}');
            }
            else if (value is IEnumerable)
            {
                sb.Append('[');
                bool bFirst = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!bFirst)
                    {
                        sb.Append(',');
                    }
                    bFirst = false;
                    writeValue(sb, item);
                }
                sb.Append(']');
            }
            else
            {
                writeString(sb, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        private static void writeString(StringBuilder sb, string str)
        {
            sb.Append('"');
            foreach (char c in str)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
