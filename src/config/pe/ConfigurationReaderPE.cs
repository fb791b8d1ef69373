using Saxon.Hej;
using Saxon.Hej.trans;

namespace Saxon.Eej.config.pe
{
    /// <summary>
    /// The configuration-file reader of the professional and enterprise configurations: it makes
    /// the configuration of the edition that the file asks for directly from the edition's class.
    /// </summary>
    public class ConfigurationReaderPE : ConfigurationReader
    {
        protected internal override Configuration makeConfigurationForEdition(string edition)
        {
            switch (edition)
            {
                case "PE":
                    return new ProfessionalConfiguration();
                case "EE":
                    return new EnterpriseConfiguration();
                default:
                    return base.makeConfigurationForEdition(edition);
            }
        }
    }
}
