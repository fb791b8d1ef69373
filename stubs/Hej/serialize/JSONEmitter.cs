// Plain stand-in for the core engine's JSONEmitter: only the members that src/ calls. Writes JSON text.
using System.Collections.Generic;
using System.IO;
using System.Text;
using Saxon.Ejava.util;
using Saxon.Hej.@event;
using Saxon.Hej.value;

namespace Saxon.Hej.serialize
{
    /// <summary>Writes maps, arrays, keys and atomic values as JSON text.</summary>
    public class JSONEmitter
    {
        private readonly PipelineConfiguration pipe;
        private readonly TextWriter writer;
        private readonly Properties outputProperties;
        private readonly Stack<bool> isFirst = new Stack<bool>();
        private bool afterKey = false;

        public JSONEmitter(PipelineConfiguration pipe, TextWriter writer, Properties outputProperties)
        {
            this.pipe = pipe;
            this.writer = writer;
            this.outputProperties = outputProperties;
        }

        private void separator()
        {
            if (afterKey)
            {
                afterKey = false;
                return;
            }
            if (isFirst.Count > 0)
            {
                if (!isFirst.Peek())
                {
                    writer.Write(",");
                }
                isFirst.Pop();
                isFirst.Push(false);
            }
        }

        public void writeKey(string key)
        {
            separator();
            writer.Write(quote(key));
            writer.Write(":");
            afterKey = true;
        }

        /// <summary>
        /// The oneLine argument is ignored and no whitespace is ever written, so output is always
        /// compact. Saxon's emitter indents maps and arrays when the indent property is yes.
        /// </summary>
        public void startMap(bool oneLine)
        {
            separator();
            writer.Write("{");
            isFirst.Push(true);
        }

        public void endMap()
        {
            isFirst.Pop();
            writer.Write("}");
        }

        public void startArray(bool oneLine)
        {
            separator();
            writer.Write("[");
            isFirst.Push(true);
        }

        public void endArray()
        {
            isFirst.Pop();
            writer.Write("]");
        }

        /// <summary>Writes a value: numbers and booleans as themselves, anything else as a JSON string.</summary>
        public void writeAtomicValue(AtomicValue item)
        {
            separator();
            if (item == null)
            {
                writer.Write("null");
            }
            else if (item is NumericValue || item is BooleanValue)
            {
                writer.Write(item.getStringValue());
            }
            else
            {
                writer.Write(quote(item.getStringValue()));
            }
        }

        public void close()
        {
            writer.Flush();
            writer.Dispose();
        }

        private static string quote(string s)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '/': sb.Append("\\/"); break;
                    default:
                        if (c < 32)
                        {
                            sb.Append("\\u").Append(((int)c).ToString("X4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}
