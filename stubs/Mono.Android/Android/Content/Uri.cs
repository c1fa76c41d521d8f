// Stand-in for Android (Mono.Android): android.net.Uri.
namespace Android.Net
{
    /// <summary>An immutable URI reference; ToString gives back the text it was parsed from.</summary>
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        public static Uri Parse(string uriString)
        {
            return new StringUri(uriString);
        }

        public abstract string Scheme { get; }

        public abstract string Host { get; }

        public abstract string Path { get; }

        public abstract string Query { get; }

        public abstract string GetQueryParameter(string key);

        public override bool Equals(object obj)
        {
            return obj is Uri other && other.ToString() == this.ToString();
        }

        public override int GetHashCode()
        {
            return this.ToString()?.GetHashCode() ?? 0;
        }

        private sealed class StringUri : Uri
        {
            private readonly string text;
            private readonly System.Uri parsed;

            public StringUri(string text)
            {
                this.text = text ?? throw new System.ArgumentNullException("uriString");
                // A relative or unreadable string leaves parsed null, so Scheme, Host, Path, Query
                // and GetQueryParameter all give null. Android also parses relative references,
                // giving for example the path of "a/b".
                System.Uri.TryCreate(text, System.UriKind.Absolute, out this.parsed);
            }

            public override string Scheme => this.parsed?.Scheme;

            public override string Host => this.parsed?.Host;

            public override string Path => this.parsed?.AbsolutePath;

            public override string Query => string.IsNullOrEmpty(this.parsed?.Query) ? null : System.Uri.UnescapeDataString(this.parsed.Query.Substring(1));

            public override string GetQueryParameter(string key)
            {
                if (this.parsed == null || string.IsNullOrEmpty(this.parsed.Query))
                    return null;
                foreach (string pair in this.parsed.Query.Substring(1).Split('&'))
                {
                    int equals = pair.IndexOf('=');
                    string name = System.Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                    if (name == key)
                        return equals < 0 ? string.Empty : System.Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
                }
                return null;
            }

            public override string ToString()
            {
                return this.text;
            }
        }
    }
}
