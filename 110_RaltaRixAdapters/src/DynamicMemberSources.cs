/*
 * Builds and splits "source:type" strings that name where a dynamic member comes from. Extender,
 * DynamicTarget and Express are the known source names.
 */
using System;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters
{
    public static class DynamicMemberSources
    {
        public const string Extender = "Extender";
        public const string DynamicTarget = "DynamicTarget";
        public const string Express = "Express";

        public static string ParseSource(string s)
        {
            string source;
            string type;
            Parse(s, out source, out type);
            return source;
        }

        public static string ParseType(string s)
        {
            string source;
            string type;
            Parse(s, out source, out type);
            return type;
        }

        public static void Parse(string s, out string source, out string type)
        {
            // Example: "Extender" gives source "Extender" and an empty type, "Extender:Foo" gives
            // "Extender" and "Foo", and "a:b:c" has three parts and throws ArgumentException.
            var array = s.Split(':');
            if (array.Length == 1)
            {
                source = s;
                type = string.Empty;
            }
            else if (array.Length == 2)
            {
                source = array[0];
                type = array[1];
            }
            else
            {
                throw new ArgumentException("Invalid dynamic member source string: '" + s + "'", nameof(s));
            }
        }

        public static string Format(string source, string type)
        {
            // An empty type gives "Extender:", which Parse splits back into "Extender" and an
            // empty type, so Format and Parse round-trip.
            return string.Format("{0}:{1}", source, type);
        }
    }
}
