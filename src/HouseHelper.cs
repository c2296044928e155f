/*
 * Gathers string helpers that the posting code uses to pick values out of URLs and page text,
 * reached statically or through one shared instance. GetUrlParamByName reads one query parameter,
 * and ParseJsParam collects the quoted literals of a script call. GetValueByParamName finds an
 * assignment in a page or script and cuts out its value according to the kind of its first
 * character. No method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Openlab.Utils;

namespace HouseClient
{
    public class HouseHelper
    {
        /// <summary>
        /// Created once, when the class is first used; its methods read no fields, so sharing it
        /// carries no state from one caller to another.
        /// </summary>
        private static readonly HouseHelper instance = new HouseHelper();

        public static HouseHelper Instance
        {
            get { return instance; }
        }

        public static string SubString(string text, int length)
        {
            return CrawlHelper.SubString(text, length);
        }

        // The decoded value of the query parameter (name compared ignoring case), or null when missing.
        public string GetUrlParamByName(string url, string name)
        {
            // A null url, or one without ?, gives null. The query stops at #, so in a?x=1#y=2 the
            // fragment is never searched.
            int start = url == null ? -1 : url.IndexOf('?');
            if (start < 0)
            {
                return null;
            }
            string query = url.Substring(start + 1);
            int hash = query.IndexOf('#');
            if (hash > -1)
            {
                query = query.Substring(0, hash);
            }
            // Only the first matching pair counts. A key without = gives an empty string, so
            // asking a?flag&x=1 for flag returns empty rather than null.
            foreach (string pair in query.Split('&'))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return eq < 0 ? string.Empty : HttpUtility.UrlDecode(pair.Substring(eq + 1));
                }
            }
            return null;
        }

        public Queue<T> ListToQueue<T>(List<T> list)
        {
            // A null list gives an empty queue; otherwise the queue takes the list's current items
            // in list order.
            return list == null ? new Queue<T>() : new Queue<T>(list);
        }

        // The contents of the literals quoted with quote, in order (foo('a','b') gives a, b); a backslash
        // escapes the quote.
        public string[] ParseJsParam(string js, char quote)
        {
            List<string> result = new List<string>();
            StringBuilder current = null;
            // Walks one character at a time, with current null while outside a literal. Text
            // between literals is skipped, and a last literal with no closing quote is dropped.
            for (int i = 0; js != null && i < js.Length; i++)
            {
                char c = js[i];
                if (current == null)
                {
                    if (c == quote)
                    {
                        current = new StringBuilder();
                    }
                }
                else if (c == '\\' && i + 1 < js.Length)
                {
                    // An escaped quote or backslash is kept without its backslash, while any other
                    // escape keeps both characters. So 'it\'s' gives it's, but in 'a\n' the
                    // backslash and n both stay.
                    i++;
                    if (js[i] != quote && js[i] != '\\')
                    {
                        current.Append(c);
                    }
                    current.Append(js[i]);
                }
                else if (c == quote)
                {
                    result.Add(current.ToString());
                    current = null;
                }
                else
                {
                    current.Append(c);
                }
            }
            return result.ToArray();
        }

        // The value given to name in a page or script (name=value or name: value): a quoted value without
        // its quotes, a {...} or [...] block whole, else the text up to the next & ; , or line end.
        public string GetValueByParamName(string body, string name, string defaultValue)
        {
            // The lookbehind stops a match inside a longer name, so for the name id the text uid=3
            // is skipped while id = 3 matches; only the first match is used.
            Match m = Regex.Match(body ?? string.Empty, @"(?<![\w$])" + Regex.Escape(name) + @"\s*[=:]\s*");
            if (!m.Success)
            {
                return defaultValue;
            }
            int start = m.Index + m.Length;
            // The pattern also consumed trailing whitespace, so a name at the very end of body
            // gets an empty value.
            if (start >= body.Length)
            {
                return string.Empty;
            }
            char c = body[start];
            int end;
            if (c == '\'' || c == '"')
            {
                start++;
                // A quoted value ends at the next quote of the same kind, with no escape handling;
                // without a closing quote the rest of body is taken.
                end = body.IndexOf(c, start);
            }
            else if (c == '{' || c == '[')
            {
                // { and [ share one depth count, and the value keeps its closing bracket, so
                // a={x:[1]} gives {x:[1]}. An unbalanced block runs to the end of body.
                int depth = 0;
                for (end = start; end < body.Length; end++)
                {
                    if (body[end] == '{' || body[end] == '[')
                    {
                        depth++;
                    }
                    else if ((body[end] == '}' || body[end] == ']') && --depth == 0)
                    {
                        end++;
                        break;
                    }
                }
            }
            else
            {
                // An unquoted value stops at the first delimiter, so a=5;b gives 5.
                end = body.IndexOfAny(new char[] { '&', ';', ',', '\r', '\n', '}' }, start);
            }
            return (end < 0 ? body.Substring(start) : body.Substring(start, end - start)).Trim();
        }
    }
}
