// Stand-in for Xamarin.Android's Java.Lang and Org.Json bindings (no Android workload here).
using System;
using System.Text.Json;

namespace Java.Lang
{
    /// <summary>Base of every bound Java type.</summary>
    public class Object : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }

        public void PrintStackTrace() => Console.Error.WriteLine(ToString());
    }
}

namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message)
        {
        }
    }

    public class JSONObject : Java.Lang.Object
    {
        readonly JsonElement root;

        public JSONObject(string json)
        {
            try
            {
                root = JsonDocument.Parse(json).RootElement;
            }
            catch (JsonException e)
            {
                throw new JSONException(e.Message);
            }
            if (root.ValueKind != JsonValueKind.Object) throw new JSONException("Value is not a JSONObject");
        }

        public bool IsNull(string name) => !root.TryGetProperty(name, out var v) || v.ValueKind == JsonValueKind.Null;

        /// <summary>Like Android: a missing name throws, other values than strings come back as their JSON text.</summary>
        public string GetString(string name)
        {
            if (!root.TryGetProperty(name, out var v)) throw new JSONException("No value for " + name);
            return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
        }

        public override string ToString() => root.GetRawText();
    }
}
