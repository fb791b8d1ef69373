// Plain stand-in for the core engine's StandardMessageHandler: only the members that src/ calls.
using Saxon.Hej;

namespace Saxon.Callbacks
{
    /// <summary>The default handler for xsl:message output of a transformation.</summary>
    public class StandardMessageHandler
    {
        private readonly Configuration config;

        public StandardMessageHandler(Configuration config)
        {
            this.config = config;
        }

        /// <summary>Writes the message to the configuration's logger.</summary>
        public void accept(Saxon.Api.Message message)
        {
            config.getLogger().info(message.ToString());
        }
    }
}
