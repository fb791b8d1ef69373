// Plain stand-in for the core engine's ConfigurationReader: only the members that src/ calls.
using System;
using System.Xml;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;

namespace Saxon.Hej.trans
{
    /// <summary>
    /// Builds a configuration from a configuration file: the root element's edition attribute
    /// (HE, PE or EE) chooses the kind of configuration, and each attribute of the global element
    /// sets the feature of that name. Other sections of the file are not read by this stand-in.
    /// </summary>
    public class ConfigurationReader
    {

        public Configuration makeConfiguration(Source source)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                if (source is StreamSource ss && ss.getInputStream() != null)
                {
                    doc.Load(ss.getInputStream());
                }
                else if (source is StreamSource sr && sr.getReader() != null)
                {
                    doc.Load(sr.getReader());
                }
                else if (source.getSystemId() != null)
                {
                    doc.Load(source.getSystemId());
                }
                else
                {
                    throw new XPathException("Configuration file source has no content or system identifier");
                }
            }
            catch (Exception e) when (e is XmlException || e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new XPathException("Failed to read configuration file " + source.getSystemId() + ": " + e.Message, e);
            }
            XmlElement root = doc.DocumentElement;
            if (root == null || root.LocalName != "configuration")
            {
                throw new XPathException("Outermost element of configuration file must be named configuration");
            }
            string edition = root.GetAttribute("edition");
            Configuration config = makeConfigurationForEdition(edition.Length == 0 ? "HE" : edition);
            foreach (XmlNode child in root.ChildNodes)
            {
                if (child is XmlElement e && e.LocalName == "global")
                {
                    foreach (XmlAttribute att in e.Attributes)
                    {
                        if (att.NamespaceURI.Length == 0)
                        {
                            try
                            {
                                config.setConfigurationProperty("http://saxon.sf.net/feature/" + att.LocalName, att.Value);
                            }
                            catch (Exception err) when (!(err is XPathException))
                            {
                                throw new XPathException("Invalid configuration property " + att.LocalName + ": " + err.Message, err);
                            }
                        }
                    }
                }
            }
            return config;
        }

        /// <summary>Creates the configuration for an edition code; the edition classes are found by name.</summary>
        protected internal virtual Configuration makeConfigurationForEdition(string edition)
        {
            switch (edition)
            {
                case "HE":
                    return new Configuration();
                case "PE":
                    return Configuration.instantiateConfiguration("Saxon.Eej.config.ProfessionalConfiguration", null);
                case "EE":
                    return Configuration.instantiateConfiguration("Saxon.Eej.config.EnterpriseConfiguration", null);
                default:
                    throw new XPathException("Unknown configuration edition " + edition);
            }
        }
    }
}
