// Plain stand-in for the core engine's Serializer: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.@event;
using Saxon.Hej.serialize;

namespace Saxon.Hej.s9api
{
    /// <summary>
    /// A destination that serializes the events it receives to a file (or to standard output if
    /// no file is set), using the configuration's serializer factory and the output properties
    /// set here.
    /// </summary>
    public class Serializer : Destination
    {
        /// <summary>A serialization parameter, identified by its name.</summary>
        public sealed class Property
        {
            public static readonly Property METHOD = new Property("method");
            public static readonly Property INDENT = new Property("indent");

            private readonly string name;

            private Property(string name)
            {
                this.name = name;
            }

            public string getName()
            {
                return name;
            }

            public override string ToString()
            {
                return name;
            }
        }

        private readonly Processor processor;
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();
        private Saxon.Ejava.io.File outputFile;

        internal Serializer(Processor processor)
        {
            this.processor = processor;
        }

        public void setOutputProperty(Property property, string value)
        {
            properties[property.getName()] = value;
        }

        public void setOutputFile(Saxon.Ejava.io.File file)
        {
            outputFile = file;
        }

        /// <summary>Returns the serializer pipeline writing to the output file (which the pipeline opens and closes).</summary>
        public Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params)
        {
            Properties props = new Properties();
            foreach (var entry in properties)
            {
                props.setProperty(entry.Key, entry.Value);
            }
            StreamResult result;
            if (outputFile != null)
            {
                result = new StreamResult(outputFile.toURI().ToString());
            }
            else
            {
                result = new StreamResult(System.Console.Out);
            }
            return processor.getUnderlyingConfiguration().getSerializerFactory()
                .getReceiver(result, new SerializationProperties(props), pipe);
        }

        /// <summary>Nothing to release: the serializer pipeline closes the file when its output ends.</summary>
        public void close()
        {
        }
    }
}
