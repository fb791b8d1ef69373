using System.IO;

namespace Saxon.Impl.Helpers {
    /// <summary>
    /// A reader over another reader that counts the lines read so far. A line ends at "\n", at
    /// "\r" or at "\r\n" (which counts once).
    /// </summary>
    public class LineNumberReader : TextReader {
        private readonly TextReader inner;
        private int lineNumber = 0;
        private bool lastWasCR = false;

        public LineNumberReader(TextReader inner) {
            this.inner = inner;
        }

        public override int Peek() {
            return inner.Peek();
        }

        public override int Read() {
            int c = inner.Read();
            count(c);
            return c;
        }

        public override string ReadLine() {
            string line = inner.ReadLine();
            if (line != null) {
                // ReadLine consumes the line end, whichever form it takes.
                lineNumber++;
                lastWasCR = false;
            }
            return line;
        }

        /// <summary>The next line without its line end, or null at the end of the input.</summary>
        public string readLine() {
            return ReadLine();
        }

        /// <summary>Close this reader and the one it reads from.</summary>
        public void close() {
            Dispose();
        }

        private void count(int c) {
            if (c == '\n') {
                if (!lastWasCR) {
                    lineNumber++;
                }
                lastWasCR = false;
            } else if (c == '\r') {
                lineNumber++;
                lastWasCR = true;
            } else {
                lastWasCR = false;
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
