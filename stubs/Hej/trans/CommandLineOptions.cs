// Plain stand-in for the core engine's CommandLineOptions: only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Saxon.Hej.lib;
using Saxon.Hej.s9api;

namespace Saxon.Hej.trans
{
    /// <summary>
    /// Declares the options a command accepts, parses a command line against them
    /// (<c>-name:value</c> options, <c>--feature:value</c> configuration settings,
    /// <c>name=value</c> parameters and positional arguments) and prints the option help.
    /// </summary>
    public class CommandLineOptions
    {
        // The low byte of an option's properties is its value type, as used by the callers.
        public const int TYPE_BOOLEAN = 1;
        public const int TYPE_FILENAME = 2;
        public const int TYPE_FILENAME_OR_URI = 3;
        public const int TYPE_INTEGER = 5;
        public const int TYPE_QNAME = 6;
        public const int TYPE_FILENAME_LIST = 7;
        public const int TYPE_INTEGER_PAIR = 10;
        /// <summary>The option takes no value.</summary>
        public const int VALUE_PROHIBITED = 512;

        private readonly Dictionary<string, int> recognizedOptions = new Dictionary<string, int>();
        private readonly Dictionary<string, string> optionHelp = new Dictionary<string, string>();
        private readonly Dictionary<string, ISet<string>> permittedValues = new Dictionary<string, ISet<string>>();
        private readonly Dictionary<string, string> defaultValues = new Dictionary<string, string>();
        private readonly Dictionary<string, string> actualOptions = new Dictionary<string, string>();
        private readonly Dictionary<string, string> configOptions = new Dictionary<string, string>();
        private readonly List<string> positionalOptions = new List<string>();
        private readonly List<KeyValuePair<string, string>> paramValues = new List<KeyValuePair<string, string>>();

        public void addRecognizedOption(string option, int optionProperties, string helpText)
        {
            recognizedOptions[option] = optionProperties;
            optionHelp[option] = helpText;
            if ((optionProperties & 0xff) == TYPE_BOOLEAN)
            {
                setPermittedValues(option, new string[] { "on", "off" }, "on");
            }
        }

        /// <summary>Restricts an option to the given values; the default (may be null) is used when the option has no value.</summary>
        public void setPermittedValues(string option, string[] values, string defaultValue)
        {
            permittedValues[option] = new HashSet<string>(values);
            if (defaultValue == null)
            {
                defaultValues.Remove(option);
            }
            else
            {
                defaultValues[option] = defaultValue;
            }
        }

        /// <summary>Parses the command line; an unknown option or an invalid value throws.</summary>
        public void setActualOptions(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg == "-")
                {
                    positionalOptions.Add(arg);
                }
                else if (arg.StartsWith("--"))
                {
                    int colon = arg.IndexOf(':');
                    if (colon < 3 || colon == arg.Length - 1)
                    {
                        throw new XPathException("Configuration option " + arg + " must have the form --name:value");
                    }
                    configOptions[arg.Substring(2, colon - 2)] = arg.Substring(colon + 1);
                }
                else if (arg.StartsWith("-"))
                {
                    string name;
                    string value;
                    int colon = arg.IndexOf(':');
                    if (colon > 0)
                    {
                        name = arg.Substring(1, colon - 1);
                        value = arg.Substring(colon + 1);
                    }
                    else
                    {
                        name = arg.Substring(1);
                        value = null;
                    }
                    if (!recognizedOptions.TryGetValue(name, out int props))
                    {
                        throw new XPathException("Command line option -" + name +
                                                 " is not recognized. Options available:" + displayPermittedOptions());
                    }
                    if (value == "?")
                    {
                        throw new XPathException(displayOptionHelp(name));
                    }
                    actualOptions[name] = checkValue(name, props, value);
                }
                else if (arg.IndexOf('=') > 0)
                {
                    // A name that begins with ! goes into the parameter list here. The engine
                    // instead reads !name=value as a serialization property.
                    int eq = arg.IndexOf('=');
                    paramValues.Add(new KeyValuePair<string, string>(arg.Substring(0, eq), arg.Substring(eq + 1)));
                }
                else
                {
                    positionalOptions.Add(arg);
                }
            }
        }

        private string checkValue(string name, int props, string value)
        {
            int type = props & 0xff;
            if (value == null || value.Length == 0)
            {
                if ((props & VALUE_PROHIBITED) != 0)
                {
                    return "";
                }
                if (defaultValues.TryGetValue(name, out string dflt))
                {
                    return dflt;
                }
                throw new XPathException("Command line option -" + name + " requires a value");
            }
            if ((props & VALUE_PROHIBITED) != 0)
            {
                throw new XPathException("Command line option -" + name + " does not take a value");
            }
            if (type == TYPE_BOOLEAN)
            {
                switch (value)
                {
                    case "on":
                    case "yes":
                    case "true":
                    case "1":
                        return "on";
                    case "off":
                    case "no":
                    case "false":
                    case "0":
                        return "off";
                    default:
                        throw new XPathException("Command line option -" + name + " must be on or off");
                }
            }
            if (permittedValues.TryGetValue(name, out ISet<string> allowed) && !allowed.Contains(value))
            {
                throw new XPathException("Bad option value -" + name + ":" + value + ". " + displayOptionHelp(name));
            }
            if (type == TYPE_INTEGER && !int.TryParse(value, out _))
            {
                throw new XPathException("Command line option -" + name + " must be an integer");
            }
            return value;
        }

        private string displayOptionHelp(string name)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-").Append(name).Append(": ").Append(optionHelp[name]);
            if (permittedValues.TryGetValue(name, out ISet<string> allowed))
            {
                sb.Append(". Permitted values: ").Append(string.Join(", ", allowed));
                if (defaultValues.TryGetValue(name, out string dflt))
                {
                    sb.Append(" (default ").Append(dflt).Append(")");
                }
            }
            return sb.ToString();
        }

        /// <summary>The value given for an option (its default if given without a value), or null if it was not given.</summary>
        public string getOptionValue(string option)
        {
            return actualOptions.TryGetValue(option, out string v) ? v : null;
        }

        public IList<string> getPositionalOptions()
        {
            return positionalOptions;
        }

        public bool definesParameterValues()
        {
            return paramValues.Count != 0;
        }

        /// <summary>
        /// Passes each <c>name=value</c> parameter to the setter as an untyped atomic value;
        /// <c>+name=file</c> and <c>?name=expression</c> forms need the full engine.
        /// </summary>
        public void setParams(Processor processor, Action<Saxon.Api.QName, Saxon.Api.XdmValue> paramSetter)
        {
            foreach (var p in paramValues)
            {
                string name = p.Key;
                if (name.StartsWith("+") || name.StartsWith("?"))
                {
                    // In the engine, +name=file supplies the document read from that file, and
                    // ?name=expression supplies the value of that XPath expression.
                    throw new NotSupportedException("Parameter " + name + ": needs the full engine, which this stand-in does not contain");
                }
                Saxon.Api.QName qn = name.StartsWith("{") ? Saxon.Api.QName.FromClarkName(name) : new Saxon.Api.QName("", name);
                // The value is built from the string, which makes it an xs:string. The engine
                // passes a plain name=value parameter as xs:untypedAtomic.
                paramSetter(qn, new Saxon.Api.XdmAtomicValue(p.Value));
            }
        }

        /// <summary>Applies the general options (and any --feature:value settings) to the processor's configuration.</summary>
        public void applyToConfiguration(Processor processor)
        {
            // Only --name:value settings and the options dtd, opt, t, xsdversion and xsiloc are
            // applied here. The engine's version also applies other options it declares, such as
            // -strip and -val.
            Configuration config = processor.getUnderlyingConfiguration();
            foreach (var entry in configOptions)
            {
                config.setConfigurationProperty("http://saxon.sf.net/feature/" + entry.Key, entry.Value);
            }
            string value = getOptionValue("dtd");
            if (value != null)
            {
                config.setConfigurationProperty(Feature<bool>.DTD_VALIDATION, value != "off");
                config.setConfigurationProperty(Feature<bool>.DTD_VALIDATION_RECOVERABLE, value == "recover");
            }
            value = getOptionValue("opt");
            if (value != null)
            {
                config.setConfigurationProperty(Feature<string>.OPTIMIZATION_LEVEL, value);
            }
            value = getOptionValue("t");
            if (value != null)
            {
                config.setConfigurationProperty(Feature<bool>.TIMING, value == "on");
            }
            value = getOptionValue("xsdversion");
            if (value != null)
            {
                config.setConfigurationProperty(Feature<string>.XSD_VERSION, value);
            }
            value = getOptionValue("xsiloc");
            if (value != null)
            {
                config.setConfigurationProperty(Feature<bool>.USE_XSI_SCHEMA_LOCATION, value == "on");
            }
        }

        /// <summary>Lists the declared options, one per line, with their value forms and help text.</summary>
        public string displayPermittedOptions()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string name in recognizedOptions.Keys.OrderBy(k => k, StringComparer.Ordinal))
            {
                int props = recognizedOptions[name];
                string form = "-" + name;
                if ((props & VALUE_PROHIBITED) == 0)
                {
                    if (permittedValues.TryGetValue(name, out ISet<string> allowed))
                    {
                        form += ":(" + string.Join("|", allowed) + ")";
                    }
                    else
                    {
                        form += ":" + typeName(props & 0xff);
                    }
                }
                sb.Append("\n  ").Append(form.PadRight(24)).Append(" ").Append(optionHelp[name]);
            }
            return sb.ToString();
        }

        private static string typeName(int type)
        {
            switch (type)
            {
                case TYPE_FILENAME:
                case TYPE_FILENAME_OR_URI:
                    return "filename";
                case TYPE_INTEGER:
                    return "integer";
                case TYPE_QNAME:
                    return "{uri}local";
                case TYPE_FILENAME_LIST:
                    return "list";
                case TYPE_INTEGER_PAIR:
                    return "min,max";
                default:
                    return "value";
            }
        }

        /// <summary>True if the name looks like a URI rather than a file name.</summary>
        public static bool isImplicitURI(string name)
        {
            return name.StartsWith("http:") || name.StartsWith("https:") || name.StartsWith("file:") ||
                   name.StartsWith("classpath:");
        }

        /// <summary>The name under which the command is run (the program's class name).</summary>
        public static string getCommandName(object command)
        {
            return command.GetType().Name;
        }
    }
}
