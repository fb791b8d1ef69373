using System;
using System.IO;
using Saxon.Eej;
using Xunit;

// The command-line runs write to standard error, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The validator's command line, run through Validate.doValidate as main runs it, with
    /// -quit:off so that a run that would exit throws instead. Inside the run, doValidate's own
    /// handler reports what was thrown as "Fatal error during validation: " and its message.
    /// </summary>
    public class ValidateTests
    {
        private static (Exception error, string log) Run(params string[] args)
        {
            TextWriter saved = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                Exception error = Record.Exception(() => new Validate().doValidate(args));
                return (error, log.ToString());
            }
            finally
            {
                Console.SetError(saved);
            }
        }

        private static string Fatal(string message) => "Fatal error during validation: " + message;

        [Fact]
        public void HelpListsEveryOptionAndEndsAsSuccess()
        {
            var (error, log) = Run("-quit:off", "-?");
            // The help run would exit with 0: badUsage("") throws an empty message instead.
            Assert.Equal(Fatal(""), error.Message);
            Assert.Contains("Format: Validate options", log);
            foreach (string option in new[] { "-config:", "-limits:", "-quit:", "-xsd:", "-xsdversion:", "-?" })
            {
                Assert.Contains(option, log);
            }
        }

        [Fact]
        public void NoArgumentsIsNoActionWithUsage()
        {
            var (error, log) = Run("-quit:off");
            Assert.Equal(Fatal("No action requested"), error.Message);
            Assert.Contains("Options available:", log);
        }

        [Fact]
        public void UsageErrorsAreReported()
        {
            Assert.Equal(Fatal("format: -limits:min,max"), Run("-quit:off", "-limits:,5").error.Message);
            Assert.Equal(Fatal("Cannot mix xsd and scm input"), Run("-quit:off", "-xsd:a.xsd", "-scmin:a.scm").error.Message);
        }

        [Fact]
        public void MissingSchemaFileIsReported()
        {
            var (error, _) = Run("-quit:off", "-xsd:" + Path.Combine(Path.GetTempPath(), "no-such-schema.xsd"), "doc.xml");
            Assert.StartsWith(Fatal("Schema file "), error.Message);
            Assert.EndsWith("does not exist", error.Message);
        }

        [Fact]
        public void SchemaProcessingNeedsALicence()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string schema = Path.Combine(dir, "schema.xsd");
            string doc = Path.Combine(dir, "doc.xml");
            File.WriteAllText(schema, "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='a' type='xs:string'/></xs:schema>");
            File.WriteAllText(doc, "<a>x</a>");
            var (error, _) = Run("-quit:off", "-xsd:" + schema, doc);
            Assert.Contains("A license is needed to use schema processing", error.Message);
        }
    }
}
