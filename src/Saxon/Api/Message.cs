namespace Saxon.Api
{
    /// <summary>
    /// A message produced by xsl:message or xsl:assert: its content, whether it terminates the
    /// transformation, and its error code.
    /// </summary>
    public class Message
    {
        private readonly XdmNode content;
        private readonly bool terminate;
        private readonly QName errorCode;

        public Message(XdmNode content, bool terminate, QName errorCode)
        {
            this.content = content;
            this.terminate = terminate;
            this.errorCode = errorCode;
        }

        /// <summary>The content of the message, as a document node.</summary>
        public XdmNode Content => content;

        /// <summary>The string value of the content.</summary>
        public string StringValue => content == null ? "" : content.StringValue;

        /// <summary>True if the message terminates the transformation.</summary>
        public bool Terminate => terminate;

        /// <summary>The error code of the message.</summary>
        public QName ErrorCode => errorCode;

        public override string ToString()
        {
            return StringValue;
        }
    }
}
