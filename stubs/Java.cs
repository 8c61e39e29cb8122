// Stand-in for the Java runtime types that the Xamarin.Android bindings expose (Mono.Android).
using System;

namespace Java.Lang
{
    public class Object
    {
    }

    public class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public class Class : Object
    {
        public static Class FromType(Type type) => new Class();
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public string Name { get; }
        public ExportAttribute(string name) { Name = name; }
    }
}

namespace Java.Net
{
    public static class URLDecoder
    {
        /// <summary>
        /// The charset argument is ignored and UTF-8 is always used, while Java's URLDecoder
        /// decodes with the named charset.
        /// </summary>
        public static string Decode(string s, string charset) => System.Net.WebUtility.UrlDecode(s);
    }
}

namespace Java.Nio.Charset
{
    public class Charset : Java.Lang.Object
    {
        readonly string name;
        public Charset(string name) { this.name = name; }
        public override string ToString() => name;
    }

    public static class StandardCharsets
    {
        public static Charset Utf8 { get; } = new Charset("UTF-8");
    }
}
