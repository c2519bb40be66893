using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Client.JSONParserHelpers
{
    /// <summary>
    /// Parses JSON into plain objects: an object becomes Dictionary&lt;string, object&gt;, an array
    /// List&lt;object&gt;, an integer long, any other number double, and strings, true, false and
    /// null what they are. Text that is not valid JSON gives null.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            int index = 0;
            object value;
            if (!TryParseValue(json, ref index, out value))
            {
                return null;
            }
            SkipWhitespace(json, ref index);
            return index == json.Length ? value : null;
        }

        private static bool TryParseValue(string json, ref int index, out object value)
        {
            value = null;
            SkipWhitespace(json, ref index);
            if (index >= json.Length)
            {
                return false;
            }
            char c = json[index];
            if (c == '{')
            {
                return TryParseObject(json, ref index, out value);
            }
            if (c == '[')
            {
                return TryParseArray(json, ref index, out value);
            }
            if (c == '"')
            {
                string text;
                bool parsed = TryParseString(json, ref index, out text);
                value = text;
                return parsed;
            }
            if (c == '-' || char.IsDigit(c))
            {
                return TryParseNumber(json, ref index, out value);
            }
            if (string.CompareOrdinal(json, index, "true", 0, 4) == 0)
            {
                index += 4;
                value = true;
                return true;
            }
            if (string.CompareOrdinal(json, index, "false", 0, 5) == 0)
            {
                index += 5;
                value = false;
                return true;
            }
            if (string.CompareOrdinal(json, index, "null", 0, 4) == 0)
            {
                index += 4;
                return true;
            }
            return false;
        }

        private static bool TryParseObject(string json, ref int index, out object value)
        {
            var result = new Dictionary<string, object>();
            value = result;
            index++;
            SkipWhitespace(json, ref index);
            if (index < json.Length && json[index] == '}')
            {
                index++;
                return true;
            }
            while (true)
            {
                SkipWhitespace(json, ref index);
                string key;
                if (index >= json.Length || json[index] != '"' || !TryParseString(json, ref index, out key))
                {
                    return false;
                }
                SkipWhitespace(json, ref index);
                if (index >= json.Length || json[index] != ':')
                {
                    return false;
                }
                index++;
                object item;
                if (!TryParseValue(json, ref index, out item))
                {
                    return false;
                }
                result[key] = item;
                SkipWhitespace(json, ref index);
                if (index >= json.Length)
                {
                    return false;
                }
                if (json[index] == '}')
                {
                    index++;
                    return true;
                }
                if (json[index] != ',')
                {
                    return false;
                }
                index++;
            }
        }

        private static bool TryParseArray(string json, ref int index, out object value)
        {
            var result = new List<object>();
            value = result;
            index++;
            SkipWhitespace(json, ref index);
            if (index < json.Length && json[index] == ']')
            {
                index++;
                return true;
            }
            while (true)
            {
                object item;
                if (!TryParseValue(json, ref index, out item))
                {
                    return false;
                }
                result.Add(item);
                SkipWhitespace(json, ref index);
                if (index >= json.Length)
                {
                    return false;
                }
                if (json[index] == ']')
                {
                    index++;
                    return true;
                }
                if (json[index] != ',')
                {
                    return false;
                }
                index++;
            }
        }

        private static bool TryParseString(string json, ref int index, out string value)
        {
            var builder = new StringBuilder();
            value = null;
            index++;
            while (index < json.Length)
            {
                char c = json[index++];
                if (c == '"')
                {
                    value = builder.ToString();
                    return true;
                }
                if (c != '\\')
                {
                    builder.Append(c);
                    continue;
                }
                if (index >= json.Length)
                {
                    return false;
                }
                c = json[index++];
                switch (c)
                {
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'u':
                        int code;
                        if (index + 4 > json.Length || !int.TryParse(json.Substring(index, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        {
                            return false;
                        }
                        builder.Append((char)code);
                        index += 4;
                        break;
                    default: builder.Append(c); break;
                }
            }
            return false;
        }

        private static bool TryParseNumber(string json, ref int index, out object value)
        {
            int start = index;
            while (index < json.Length && "+-0123456789.eE".IndexOf(json[index]) >= 0)
            {
                index++;
            }
            string number = json.Substring(start, index - start);
            long integer;
            if (number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
            {
                value = integer;
                return true;
            }
            double real;
            bool parsed = double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out real);
            value = real;
            return parsed;
        }

        private static void SkipWhitespace(string json, ref int index)
        {
            while (index < json.Length && char.IsWhiteSpace(json[index]))
            {
                index++;
            }
        }
    }
}
