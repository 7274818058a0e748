// Stand-in for the Java bridge of Mono.Android (Java.Lang, Java.Interop).
namespace Java.Lang
{
    public class Object : IDisposable
    {
        public static implicit operator Object(Object[] value) => new ObjectArray(value);

        /// <summary>
        /// Dispose frees nothing here, unlike Mono.Android, which releases the Java peer.
        /// </summary>
        public void Dispose() { }

        private sealed class ObjectArray(Object[] items) : Object
        {
            public override string ToString() => string.Join(", ", items.Select(i => i?.ToString()));
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute() { }

        public ExportAttribute(string name) => Name = name;

        public string? Name { get; }
    }
}
