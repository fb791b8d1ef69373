// Plain stand-in for the core engine's UnparsedEntity: only the members that src/ and the stand-ins call.
namespace Saxon.Hej.pull
{
    /// <summary>An unparsed entity declared in a document's DTD: its name, system id and public id.</summary>
    public class UnparsedEntity
    {
        private readonly string name;
        private readonly string systemId;
        private readonly string publicId;

        public UnparsedEntity(string name, string systemId, string publicId)
        {
            this.name = name;
            this.systemId = systemId;
            this.publicId = publicId;
        }

        public string getName() { return name; }
        public string getSystemId() { return systemId; }
        public string getPublicId() { return publicId; }
    }
}
