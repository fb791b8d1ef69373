/*
 * Adapts a TextWriter to a Logger by collecting characters into a line buffer and sending each
 * completed line as an INFO message. Flush and Close send any unfinished line. All other writes
 * end up in the single-character Write.
 */
using System.IO;
using System.Text;
using Saxon.Hej.lib;
using Saxon.Ejava.lang;
using StringBuilder = Saxon.Ejava.lang.StringBuilder;

namespace Saxon.Impl.Overrides
{
    public class LoggingWriter: TextWriter
    {
        private readonly StringBuilder builder = new StringBuilder();
        private readonly Logger logger;

        public LoggingWriter(Logger logger)
        {
            this.logger = logger;
        }


        public override Encoding Encoding { get { return Encoding.UTF8; } }

        public override void Write(char[] cbuf, int off, int len)
        {
            // Routes each character through Write(char) so that newlines in the array also end
            // messages.
            for (int i = 0; i < len; i++)
            {
                char c = cbuf[off + i];
                this.Write(c);
            }
        }

        public override void Write(char ch)
        {
            // Only '\n' ends a message, and it is not included. A preceding '\r' stays in the
            // buffer as part of the line.
            if (ch == '\n')
            {
                logger.println(builder.ToString(), Logger.INFO);
                builder.setLength(0);
            }
            else
            {
                builder.append(ch);
            }
        }

        public override void Flush()
        {
            // An empty buffer logs nothing, so repeated Flush calls emit no blank messages.
            if (builder.length() > 0)
            {
                logger.println(builder.ToString(), Logger.INFO);
                builder.setLength(0);
            }
        }


        public override void Close()
        {
            Flush();
        }

    }
}
