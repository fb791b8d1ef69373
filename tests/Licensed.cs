using System;
using System.IO;
using System.Reflection;
using Saxon.Eej;
using Saxon.Eej.config;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the validator behind the licence check, as ../shared/behind does: the configuration and
    /// its verifier are put, by reflection, in the state that a verified licence leaves. Only tests
    /// do this; nothing in the program can.
    /// </summary>
    internal static class Licensed
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        private static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, All);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(name);
        }

        /// <summary>A configuration in the state that a verified licence leaves.</summary>
        public static EnterpriseConfiguration Configuration()
        {
            var config = new EnterpriseConfiguration();
            object verifier = Field(config.GetType(), "verifier").GetValue(config);
            Type licenseType = typeof(Verifier).GetNestedType("License", All);
            Type featuresType = licenseType.GetField("features", All).FieldType;
            object features = Activator.CreateInstance(featuresType);
            foreach (var (key, value) in new[] { ("SAV", "yes"), ("SAQ", "yes"), ("SAT", "yes"), ("Serial", "test"), ("Expiration", "never") })
            {
                featuresType.GetMethod("setProperty").Invoke(features, new object[] { key, value });
            }
            Field(verifier.GetType(), "primaryLicense").SetValue(verifier, Activator.CreateInstance(licenseType, features));
            Field(verifier.GetType(), "status").SetValue(verifier, 1);
            Field(config.GetType(), "licenseFound").SetValue(config, true);
            Field(config.GetType(), "licenseNotFound").SetValue(config, false);
            config.GetType().GetMethod("setLicensedFeatures", All).Invoke(config, null);
            return config;
        }

        /// <summary>
        /// Runs Validate.doValidate with -quit:off in <paramref name="dir"/>: the exit code (2 when the
        /// run throws instead of exiting) and what it wrote to standard error and output.
        /// </summary>
        public static (int code, string log) Run(string dir, params string[] args)
        {
            TextWriter savedError = Console.Error, savedOut = Console.Out;
            string savedDir = Directory.GetCurrentDirectory();
            var log = new StringWriter();
            Console.SetError(log);
            Console.SetOut(log);
            Directory.SetCurrentDirectory(dir);
            try
            {
                var app = new Validate();
                Field(typeof(Validate), "config").SetValue(app, Configuration());
                string[] all = new string[args.Length + 1];
                all[0] = "-quit:off";
                args.CopyTo(all, 1);
                int code = 2;
                Exception error = Record.Exception(() => code = app.doValidate(all));
                return (error == null ? code : 2, log.ToString());
            }
            finally
            {
                Directory.SetCurrentDirectory(savedDir);
                Console.SetError(savedError);
                Console.SetOut(savedOut);
            }
        }

        /// <summary>A new temporary folder holding the given files (name, content pairs).</summary>
        public static string Folder(params string[] namesAndContents)
        {
            string dir = Directory.CreateTempSubdirectory("validate-").FullName;
            for (int i = 0; i < namesAndContents.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(dir, namesAndContents[i]), namesAndContents[i + 1]);
            }
            return dir;
        }
    }
}
