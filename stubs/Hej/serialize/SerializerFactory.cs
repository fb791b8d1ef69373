// Plain stand-in for the core engine's SerializerFactory: only the members that src/ calls or overrides.
using System;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Hej.serialize
{
    /// <summary>
    /// Builds serialization pipelines: for a result and a set of serialization properties, the
    /// chain of filters (indenter, character maps, namespace fix-up) and the emitter for the
    /// output method.
    /// </summary>
    public class SerializerFactory
    {
        private static readonly HashSet<string> yesNoKeys = new HashSet<string>
        {
            "byte-order-mark", "escape-uri-attributes", "include-content-type", "indent", "omit-xml-declaration",
            "undeclare-prefixes", "allow-duplicate-names", "build-tree"
        };

        private static readonly HashSet<string> otherKeys = new HashSet<string>
        {
            "method", "version", "encoding", "standalone", "doctype-public", "doctype-system", "cdata-section-elements",
            "media-type", "normalization-form", "use-character-maps", "item-separator", "html-version",
            "suppress-indentation", "json-node-output-method", "parameter-document"
        };

        private readonly Configuration config;

        public SerializerFactory(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration() { return config; }

        /// <summary>Makes the receiver that serializes to the result according to the properties.</summary>
        public virtual Receiver getReceiver(Result result, SerializationProperties parameters, PipelineConfiguration pipe)
        {
            Properties props = parameters.getProperties();
            string method = props.getProperty("method") ?? "xml";
            UnicodeWriter writer;
            bool mustClose = false;
            ExpandedStreamResult expanded = null;
            if (result is UnicodeWriterResult uwr)
            {
                writer = uwr.getUnicodeWriter();
            }
            else if (result is StreamResult sr)
            {
                expanded = new ExpandedStreamResult(config, sr, props);
                writer = expanded.obtainUnicodeWriter();
                mustClose = expanded.isMustCloseAfterUse();
            }
            else
            {
                // Only stream results and Unicode-writer results are accepted in this stub.
                // Saxon's factory also takes other kinds of result, such as a Receiver or a SAX
                // result.
                throw new NotSupportedException("SerializerFactory.getReceiver: a result of type "
                    + (result == null ? "null" : result.GetType().Name) + " needs the full engine, which this stand-in does not contain");
            }
            bool indent = "yes".Equals(props.getProperty("indent"));
            Receiver target;
            switch (method)
            {
                case "xml":
                {
                    XMLEmitter emitter = (XMLEmitter)newXMLEmitter(props);
                    prepare(emitter, pipe, writer, mustClose, props);
                    target = createXMLSerializer(emitter, parameters);
                    break;
                }
                case "html":
                {
                    Emitter emitter = newHTMLEmitter(props);
                    prepare(emitter, pipe, writer, mustClose, props);
                    target = indent ? newHTMLIndenter(emitter, props) : emitter;
                    target = new NamespaceReducer(withCharacterMaps(target, parameters));
                    break;
                }
                case "xhtml":
                {
                    Emitter emitter = newXHTMLEmitter(props);
                    prepare(emitter, pipe, writer, mustClose, props);
                    target = indent ? newXHTMLIndenter(emitter, props) : emitter;
                    target = new NamespaceReducer(withCharacterMaps(target, parameters));
                    break;
                }
                case "text":
                {
                    Emitter emitter = new TEXTEmitter();
                    prepare(emitter, pipe, writer, mustClose, props);
                    target = addTextOutputFilter(withCharacterMaps(emitter, parameters), props);
                    break;
                }
                // Both methods throw in this stub. Saxon's factory has emitters for JSON and
                // adaptive output.
                case "json":
                case "adaptive":
                    throw new NotSupportedException("The " + method + " output method needs the full engine, which this stand-in does not contain");
                default:
                    if (method.StartsWith("Q{"))
                    {
                        target = createSaxonSerializationMethod(method, parameters, pipe, null, null, expanded, result);
                        break;
                    }
                    throw new XPathException("Unknown serialization method " + method, "SEPM0016");
            }
            // This stub returns the receiver without the CDATA filter or Unicode normalizer that
            // Saxon's factory adds, so cdata-section-elements and normalization-form do not change
            // the output here.
            return target;
        }

        private static void prepare(Emitter emitter, PipelineConfiguration pipe, UnicodeWriter writer, bool mustClose, Properties props)
        {
            emitter.setPipelineConfiguration(pipe);
            emitter.setUnicodeWriter(writer);
            emitter.setMustClose(mustClose);
            emitter.setOutputProperties(props);
        }

        private static Receiver withCharacterMaps(Receiver next, SerializationProperties parameters)
        {
            string maps = parameters.getProperty("use-character-maps");
            CharacterMapIndex index = parameters.getCharacterMapIndex();
            if (maps == null || maps.Trim().Length == 0 || index == null)
            {
                return next;
            }
            Dictionary<int, string> combined = new Dictionary<int, string>();
            foreach (string token in maps.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (CharacterMap m in index)
                {
                    if (m.getName().getClarkName() == token || m.getName().getEQName() == token)
                    {
                        foreach (KeyValuePair<int, string> e in m.entries())
                        {
                            combined[e.Key] = e.Value;
                        }
                    }
                }
            }
            CharacterMapExpander expander = new CharacterMapExpander(next);
            expander.setCharacterMap(new CharacterMap(null, combined));
            return expander;
        }

        /// <summary>The pipeline in front of an XML emitter: indenter if indent=yes, character maps, namespace fix-up.</summary>
        protected internal virtual SequenceReceiver createXMLSerializer(XMLEmitter emitter, SerializationProperties parameters)
        {
            Properties props = parameters.getProperties();
            Receiver target = emitter;
            if ("yes".Equals(props.getProperty("indent")))
            {
                target = newXMLIndenter(emitter, props);
            }
            // Saxon's XML pipeline also inserts a CDATA filter when cdata-section-elements is set
            // and a Unicode normalizer when normalization-form is set. This stub inserts neither.
            target = withCharacterMaps(target, parameters);
            return new NamespaceReducer(target);
        }

        protected internal virtual SequenceReceiver createSaxonSerializationMethod(string method, SerializationProperties serProps,
                                                                                   PipelineConfiguration pipe, CharacterMapExpander characterMapExpander,
                                                                                   ProxyReceiver normalizer, ExpandedStreamResult expandedResult,
                                                                                   Result result)
        {
            throw new XPathException("Unknown serialization method " + method, "SXCH0004");
        }

        protected internal virtual ProxyReceiver newHTMLIndenter(Receiver next, Properties outputProperties)
        {
            HTMLIndenter r = new HTMLIndenter(next, "html");
            r.setOutputProperties(outputProperties);
            return r;
        }

        protected internal virtual ProxyReceiver newXHTMLIndenter(Receiver next, Properties outputProperties)
        {
            HTMLIndenter r = new HTMLIndenter(next, "xhtml");
            r.setOutputProperties(outputProperties);
            return r;
        }

        protected internal virtual ProxyReceiver newXMLIndenter(XMLEmitter next, Properties outputProperties)
        {
            XMLIndenter r = new XMLIndenter(next);
            r.setOutputProperties(outputProperties);
            return r;
        }

        protected internal virtual Emitter newXMLEmitter(Properties properties) { return new XMLEmitter(); }

        protected internal virtual Emitter newHTMLEmitter(Properties properties)
        {
            string version = properties.getProperty("html-version");
            if (version != null && version.Trim().StartsWith("5"))
            {
                return new HTML50Emitter();
            }
            return new HTML40Emitter();
        }

        protected internal virtual Emitter newXHTMLEmitter(Properties properties)
        {
            string version = properties.getProperty("html-version");
            if (version != null && version.Trim().StartsWith("5"))
            {
                return new XHTML5Emitter();
            }
            return new XHTML1Emitter();
        }

        protected internal virtual ProxyReceiver newAttributeSorter(Receiver next, Properties outputProperties)
        {
            AttributeSorter r = new AttributeSorter(next);
            r.setOutputProperties(outputProperties);
            return r;
        }

        /// <summary>Namespace declarations are written in the order the events give them: the next receiver is returned.</summary>
        protected internal virtual Receiver newNamespaceSorter(Receiver next, Properties outputProperties) { return next; }

        public virtual Receiver addTextOutputFilter(Receiver next, Properties properties) { return next; }

        public virtual SequenceReceiver prepareNextStylesheet(PipelineConfiguration pipe, string href, string baseURI, Result result)
        {
            throw new XPathException("The next-in-chain serialization parameter needs the professional edition", "SXSE0002");
        }

        /// <summary>Checks (and normalizes) the value of a serialization parameter.</summary>
        public virtual string checkOutputProperty(string key, string value)
        {
            if (key.StartsWith("{"))
            {
                if (key.StartsWith("{http://saxon.sf.net/}"))
                {
                    checkExtensions(key);
                }
                return value;
            }
            if (yesNoKeys.Contains(key))
            {
                return value == null ? null : checkYesOrNo(key, value);
            }
            // This stub returns the values of these keys without any check. Saxon's factory
            // validates several of them; for instance, standalone must be yes, no or omit.
            if (otherKeys.Contains(key))
            {
                return value;
            }
            throw new XPathException("Unknown serialization parameter " + Err.wrap(key), "XQST0109");
        }

        protected internal virtual void checkExtensions(string key)
        {
            throw new XPathException("Serialization parameter " + key + " needs the professional edition", "XQST0109");
        }

        protected internal virtual Comparer<AtomicValue> getPropertySorter(string propertyOrder)
        {
            throw new XPathException("The property-order serialization parameter needs the professional edition", "XQST0109");
        }

        protected static string checkYesOrNo(string key, string value)
        {
            string v = value.Trim();
            if (v == "yes" || v == "true" || v == "1")
            {
                return "yes";
            }
            if (v == "no" || v == "false" || v == "0")
            {
                return "no";
            }
            throw new XPathException("Serialization parameter " + Err.wrap(key) + " must have the value yes or no", "SEPM0016");
        }

        protected static void checkNonNegativeInteger(string key, string value)
        {
            int n;
            if (!int.TryParse(value.Trim(), out n) || n < 0)
            {
                throw new XPathException("Value of " + Err.wrap(key) + " must be a non-negative integer", "SEPM0016");
            }
        }

        protected static string checkListOfEQNames(string key, string value)
        {
            foreach (string token in value.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                checkEQName(key, token);
            }
            return value;
        }

        protected static string checkListOfEQNamesAllowingStar(string key, string value)
        {
            foreach (string token in value.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (token != "*")
                {
                    checkEQName(key, token);
                }
            }
            return value;
        }

        private static void checkEQName(string key, string token)
        {
            string local = token;
            if (token.StartsWith("Q{") || token.StartsWith("{"))
            {
                int close = token.IndexOf('}');
                if (close < 0)
                {
                    throw new XPathException("Value of " + Err.wrap(key) + " contains a malformed name " + Err.wrap(token), "SEPM0016");
                }
                local = token.Substring(close + 1);
            }
            if (!NameChecker.isValidNCName(local))
            {
                throw new XPathException("Value of " + Err.wrap(key) + " contains an invalid name " + Err.wrap(token), "SEPM0016");
            }
        }
    }
}
