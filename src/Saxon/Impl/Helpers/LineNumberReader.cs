using System.IO;

namespace Saxon.Impl.Helpers {
    /// <summary>
    /// A reader over another reader, giving it the readLine and close that callers expect.
    /// </summary>
    public class LineNumberReader : TextReader {
        private readonly TextReader inner;

        public LineNumberReader(TextReader inner) {
            this.inner = inner;
        }

        public override int Peek() {
            return inner.Peek();
        }

        public override int Read() {
            return inner.Read();
        }

        public override string ReadLine() {
            return inner.ReadLine();
        }

        /// <summary>The next line without its line end, or null at the end of the input.</summary>
        public string readLine() {
            return ReadLine();
        }

        /// <summary>Close this reader and the one it reads from.</summary>
        public void close() {
            Dispose();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
