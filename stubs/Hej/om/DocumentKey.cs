// Plain stand-in for the core engine's DocumentKey: the key (an absolute URI) under which a document is known.
namespace Saxon.Hej.om
{
    public class DocumentKey
    {
        private readonly string uri;

        public DocumentKey(string uri)
        {
            this.uri = uri;
        }

        public override bool Equals(object obj)
        {
            return obj is DocumentKey k && k.uri == uri;
        }

        public override int GetHashCode()
        {
            return uri == null ? 0 : uri.GetHashCode();
        }

        public override string ToString()
        {
            return uri;
        }
    }
}
