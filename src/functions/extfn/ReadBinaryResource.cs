/*
 * Reads every byte of the resource at a URL and returns them as an xs:base64Binary value. The
 * stream is read in 4096-byte chunks into a list, and the chunks are then copied end to end into
 * one array of the exact total size. Failures while opening or reading are reported with error
 * code SXJE0053.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Ejava.net;
using Saxon.Ejava.util;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Impl.Overrides;

namespace Saxon.Eej.functions.extfn
{
    public class ReadBinaryResource : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments) {
            try {
                string href = arguments[0].head().getStringValue();
                Stream input;
                try {
                    // Any exception while building the URL or opening the stream, whether a
                    // malformed string or an unreachable resource, becomes the same dynamic error.
                    input = ResourceLoader.urlStream(new URL(href));
                }catch(System.Exception e) {
                    throw new XPathException("saxon:read-binary-resource - invalid or inaccessible URL " + href, "SXJE0053");
                }
                try {
                IList<byte[]> buffers = new List<byte[]>();
                int totalBytes = 0;
                while (true) {
                    byte[] buffer = new byte[4096];
                    int currentBytes = input.Read(buffer); //if no bytes are read, returns 0.
                    // A read of zero bytes ends the loop.
                    if (isFinished(currentBytes)) {
                        break;
                    }
                    // Short reads can happen at any point, not only at the end, so each partial
                    // chunk is trimmed. For example, a 10000-byte resource read as 4096, 4096 and
                    // 1808 bytes yields three chunks and a total of 10000.
                    if (currentBytes < 4096) {
                        // trim the buffer to the number of bytes read
                        buffer = Arrays.copyOf(buffer, currentBytes);
                    }
                    buffers.Add(buffer);
                    totalBytes += currentBytes;
                }
                byte[] totalBuffer = new byte[totalBytes];
                int offset = 0;
            
                foreach (byte[] buffer in buffers) {
                    Saxon.Ejava.lang.System.arraycopy(buffer, 0, totalBuffer, offset, buffer.Length);
                    offset += buffer.Length;
                }

                return new Base64BinaryValue(totalBuffer);
                } finally {
                    // The stream is disposed even when copying throws.
                    input.Dispose();
                }
            } catch (IOException e) {
                throw new XPathException("saxon:read-binary-resource: I/O error: "+e.Message, "SXJE0053");
            }
        }

        private bool isFinished(int indicator) {
            return indicator == 0;
        }
    }
}
