using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Ejava.util;
using Saxon.Impl.Helpers;

using System;
using System.IO;
using System.Net;

namespace Saxon.Eej.config
{

    /// <summary>
    /// This abstract class is subclassed to match a license key read from a file or supplied
    /// by the user against its signature, and to hold the information contained in the license.
    /// </summary>
    public abstract class Verifier
    {

        /// <summary>
        /// DISABLED and MS_A_DAY are constants. MS_A_DAY is 86,400,000 ms and is used to turn the
        /// time to expiry into days.
        /// </summary>
        private const bool DISABLED = false;

        private const int MS_A_DAY = 24 * 60 * 60 * 1000;

        private License primaryLicense = null;

        /// <summary>
        /// The current state of the Verifier object: UNREAD, AVAILABLE, or UNAVAILABLE
        /// </summary>
        protected internal int status = UNREAD;

        /// <summary>
        /// The status only moves from UNREAD to AVAILABLE or UNAVAILABLE. loadPrimaryLicense never
        /// retries once the status is UNAVAILABLE. Only the explicit load methods change it again.
        /// </summary>
        private const int UNREAD = 0;      // Verifier state is initial
        private const int AVAILABLE = 1;   // License has been read and verified (but may have expired)
        private const int UNAVAILABLE = 2;   // License either not found or invalid

        /// <summary>
        /// The name of the file containing the license
        /// </summary>
        protected internal const string LICENSE_FILE_NAME = "saxon-license.lic";

        /// <summary>
        /// Load the License file from Net or disk.
        /// </summary>
        /// <param name="config">The Configuration object. This is used to locate the place to
        /// search for the license file. If this is null, then the license file is taken from the current directory.
        /// The value may also be an absolute filename or url (as a string, or as a Source object)
        /// </param>
        /// 
        protected internal abstract void loadLicense(Hej.Configuration config);

        /// <summary>
        /// Check whether the supplied data matches its signature, and return true if they do
        /// </summary>
        /// <param name="data">the data to be checked</param>
        /// <param name="signature">the signature</param>
        /// <returns>true if the data matches the signature</returns>
        /// 
        protected internal abstract bool verify(string data, string signature);

        /// <summary>
        /// This maps the ids handed out by registerSecondaryLicense to parsed licences. Entries are
        /// never removed.
        /// </summary>
        private readonly IntHashMap<License> secondaryLicenses = new IntHashMap<License>();

        /// <summary>
        /// Constructor
        /// </summary>
        internal Verifier() { }

        /// <summary>
        /// Set the primary license: called when verification succeeds
        /// </summary>
        /// <param name="license">the verified license</param>
        protected internal void setPrimaryLicense(License license)
        {
            primaryLicense = license;
        }

        /// <summary>
        /// Get the primary license
        /// </summary>
        /// <returns>the verified license</returns>
        protected internal License getPrimaryLicense()
        {
            return primaryLicense;
        }


        internal void displayLicenseMessage(Hej.Configuration config)
        {
            loadPrimaryLicense(config);
            if (config.isTiming())
            {
                config.getLogger().info("Using license serial number " + getSerialNumber());
            }
            if (!config.getConfigurationProperty<bool>(Hej.lib.Feature<bool>.SUPPRESS_EVALUATION_EXPIRY_WARNING))
            {
                int remaining = primaryLicense.daysLeft();
                if (remaining == 1)
                {
                    config.getLogger().info("****** Saxon license expires tomorrow! ******");
                }
                else if (remaining > 0 && remaining < 30)
                {
                    config.getLogger().info("Saxon license expires in " + remaining + " days");
                }
            }
        }

        /// <summary>
        /// Get a license feature. Returns null if the featue is not available.
        /// Available features are: "version", "owner", "user", "issued", "expiry", "serial"
        /// </summary>
        /// <param name="name">the name of the feature</param>
        /// <param name="config">the Saxon Configuration</param>
        /// <returns>the value of the feature, or null if the feature is not present in the license</returns>
        public string getFeature(string name, Hej.Configuration config)
        {
            loadPrimaryLicense(config);
            return primaryLicense.getFeature(name);
        }


        internal void loadPrimaryLicense(Hej.Configuration config)
        {
            // A licence that failed or was disabled stays unavailable. Every later call throws
            // reason 3 without retrying.
            if (status == UNAVAILABLE)
            {
                throw new LicenseException("Saxon license disabled",
                        3);
            }
            if (status == UNREAD)
            {
                try
                {
                    loadLicense(config);
                    // The status is set only after loadLicense returns. On failure, the catch
                    // clears the licence and marks it unavailable before rethrowing.
                    status = AVAILABLE;
                }
                catch (LicenseException)
                {
                    primaryLicense = null;
                    status = UNAVAILABLE;
                    throw;
                }
            }
        }

        /// <summary>
        /// Load a license from the filing system or Net
        /// </summary>
        /// <param name="filename">the address of the license file</param>
        /// 
        internal void loadLicense(String filename)
        {
            lock(this) {
                Stream instream;
                bool notfound = false;
                try {
                    // A "file:" prefix is opened as a URI. Any other string is treated as a local
                    // path.
                    if (filename.StartsWith("file:")) {
                        instream = connectToURI(filename);
                    }
                    else {
                        // The existence check happens before opening, so an open failure can be
                        // classed as "not found" (reason 3) or "unreadable" (reason 5).
                        notfound = !new Saxon.Ejava.io.File(filename).exists();
                        instream = System.IO.File.OpenRead(filename);
                    }
                    primaryLicense = readLicenseFile(instream);
                    status = AVAILABLE;
                    // The stream is closed only on success. If parsing throws a LicenseException,
                    // the stream is left open.
                    instream.Close();
                }
                catch (IOException) {
                    primaryLicense = null;
                    status = UNAVAILABLE;
                    throw new LicenseException("Failed to read license file " + filename,
                        notfound ? 3 : 5);
                }
            }
        }

        protected internal Stream connectToURI(string uri)
        {
            var wc = new WebClient();
            return wc.OpenRead(uri);
        }

        /// <summary>
        /// Install a local (secondary) license for a code module (stylesheet, query,
        /// or schema). This may well have been included in the code supplied by its original author.
        /// </summary>
        /// <param name="dmk">the contents of the license file, base64-encoded</param>
        /// <returns>an integer to act as a reference for the license</returns>
        /// <exception cref="LicenseException">if the license is invalid</exception>
        /// 
        internal int registerSecondaryLicense(String dmk)
        {
            lock(this) {
                try {
                    Saxon.Hej.value.Base64BinaryValue bin =
                    new Saxon.Hej.value.Base64BinaryValue(Hej.str.StringView.of(dmk).tidy());
                    MemoryStream sourceStream =
                        new MemoryStream(bin.getBinaryValue());
                    License license = configure(new StreamReader(sourceStream, System.Text.Encoding.UTF8), true);
                    // The key starts from the hash of the text, masked to 18 bits (0 to 262,143).
                    // It then moves upwards past any ids already in use, so registering the same
                    // text twice yields two distinct ids.
                    int key = (dmk.GetHashCode() & 0x3ffff);  // for want of something better
                    while (secondaryLicenses.get(key) != null) {
                        key++;
                    }
                    secondaryLicenses.put(key, license);
                    return key;
                }
                catch (Hej.trans.XPathException e) {
                    // Malformed base64 is reported as an invalid licence (reason 2).
                    throw new LicenseException(e.Message, 2);
                }
            }

        }

        /// <summary>
        /// Instruct Saxon not to attempt any licensed operations. This option
        /// must be used with Saxon-EE if no license can be found. No licensed
        /// code will run with the option selected
        /// </summary>
        /// 
        internal void disableLicensing()
        {
            primaryLicense = null;
            status = UNAVAILABLE;
        }

        /// <summary>
        /// Determine whether a particular feature is allowed by a secondary license that is local
        /// to a stylesheet, query, or schema.
        /// </summary>
        /// <param name="license">the local license</param>
        /// <param name="feature">the required feature</param>
        /// <returns>true if the named feature is licensed by the local license</returns>
        /// 
        internal bool isFeatureAllowedBySecondaryLicense(int license, int feature)
        {
            lock(this) {
                License lic = secondaryLicenses.get(license);
                if (lic == null) {
                    return false;
                }
                // A local licence grants feature 8 unconditionally. Features 1, 2 and 4 each need
                // their own "yes" entry, and any other feature is refused.
                switch (feature) {
                    case 2:
                        return "yes".Equals(lic.getFeature("SAT"));
                    case 4:
                        return "yes".Equals(lic.getFeature("SAQ"));
                    case 1:
                        return "yes".Equals(lic.getFeature("SAV"));
                    case 8:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Read and parse the license file, verify its signature
        /// </summary>
        /// <param name="is">a stream from which the license file may be read</param>
        /// <returns>a License object containing the information from the license file</returns>
        /// 
        protected internal License readLicenseFile(Stream @is)
        {
            return configure(new StreamReader(@is, System.Text.Encoding.UTF8), false);
        }

        /// <summary>
        /// Supply the license key in the form of a text string supplied in an Reader.
        /// </summary>
        /// <remarks>This method can only be used to set a license for an OEM edition.
        /// </remarks>
        /// <param name="reader">From the Reader the text of the license key can be read.</param>
        internal void supplyLicenseKey(TextReader reader)
        {
            lock(this) {
                License license = configure(reader, false);
                String company = license.getFeature("Company");
                // Only licences whose Company value starts with "OEM" are accepted here. A
                // rejected key also clears any previously loaded primary licence.
                if (company == null || !(company.StartsWith("OEM"))) {
                    primaryLicense = null;
                    status = UNAVAILABLE;
                    throw new Saxon.Ejava.lang.IllegalArgumentException("License key supplied is not a valid OEM license key");
                }

                primaryLicense = license;
                status = AVAILABLE;
            }
        }

        /// <summary>
        /// Helper method to parse the license file
        /// </summary>
        /// <param name="reader">the reader from which the license file content is read</param>
        /// <param name="embedded">true if the license is embedded within the requesting module itself</param>
        /// <returns>the License object</returns>
        /// <exception cref="LicenseException">if reading the license fails in any way</exception>
        /// 
        private License configure(TextReader reader, bool embedded)
        {

            License license;
            TextReader ins = makeLineReader(reader);
            try
            {
                string s;
                String data;
                Saxon.Ejava.lang.StringBuilder buffer = new Saxon.Ejava.lang.StringBuilder(80);

                Properties lprops = new Properties();
                license = new License(lprops);
                String signature = "";

                while ((s = readLine(ins)) != null)
                {
                    // Lines whose trimmed text starts with '#' or '!' are comments and are
                    // skipped. Blank lines give an empty name and are dropped below.
                    if (s.Trim().IndexOf('#') != 0 && s.Trim().IndexOf('!') != 0)
                    {
                        // p > 0 means the split happens at the first '='. A line with no '=', or
                        // starting with '=', is taken whole as a name with an empty value.
                        int p = s.IndexOf('=');
                        String name, value;
                        if (p > 0)
                        {
                            name = s.Substring(0, p).Trim();
                            value = s.Substring(p += 1).Trim();
                        }
                        else
                        {
                            name = s.Trim();
                            value = "";
                        }
                        if (!"".Equals(name))
                        {
                            lprops.setProperty(name, value);
                            // The signature line is excluded from the signed data. Every other
                            // entry is appended as "name=value\n" in file order, so the verified
                            // text depends on line order and on the trimming above.
                            if ("Signature".Equals(name))
                            {
                                signature = value;
                            }
                            else
                            {
                                // A repeated name is appended to the signed data twice, but lprops
                                // keeps only the last value.
                                buffer.append(name).append('=').append(value).append('\n');
                            }
                        }
                    }
                }

                data = buffer.ToString();
                // A missing Signature line leaves the signature as "", and it is still passed to
                // verify.
                bool verified = verify(data, signature);

                String s1 = embedded ? "embedded license" : "license file";
                if (!verified)
                {
                    throw new LicenseException("Invalid " + s1 + " found",
                        2);
                }
                String serial = license.getFeature("Serial");
                s1 += " (serial number " + serial + ")";

                // daysLeft returns 0 for OEM or no-expiry licences and -1 when Expiration is
                // absent. So a licence with no Expiration is treated as one day expired and falls
                // into the delay branch.
                int daysLeft = license.daysLeft();
                if (daysLeft < 0)
                {
                    // expired
                    if ("yes".Equals(lprops.getProperty("Evaluation")) ||
                            daysLeft < -45)
                    {
                        license.clearFeatures();
                        throw new LicenseException("The " + s1 + " has expired",
                            1);
                    }
                    else if (daysLeft < -15)
                    {
                        Console.Error.WriteLine("Saxon " + s1 + " has expired. \n" +
                                "*** You are using the software without lawful authority. ***\n" +
                                "You must obtain a new license immediately.");
                    }
                    else
                    {
                        Console.Error.WriteLine("Saxon " + s1 + " has expired. \n" +
                                "*** You are using the software without lawful authority. ***\n" +
                                "You must obtain a new license immediately; meanwhile a " +
                                "delay of " + Math.Abs(daysLeft) * 2 +
                                " seconds will be imposed. This delay will increase every day.");

                        try
                        {
                            Saxon.Ejava.lang.Thread.sleep(Math.Abs(daysLeft) * 2 * 1000);
                        }
                        catch (System.Threading.ThreadInterruptedException)
                        {
                            throw new LicenseException("Saxon license " + s1 + " has expired",
                                1);
                        }
                    }
                }



                // Check the licence covers the issue date of this major release
                var issueDate = new Saxon.Hej.value.DateValue(Hej.str.BMPString.of(lprops.getProperty("Issued").Substring(0, 10) + "Z"));
                var latestDate = new Saxon.Hej.value.DateValue(Hej.str.BMPString.of(Hej.Version.getMajorReleaseDate() + "Z"));
                String upgradeDays = lprops.getProperty("UpgradeDays");
                // The default upgrade window is 366 days, which covers a full year even when it
                // includes a leap day.
                int upgradeDaysInt = 366;
                if (upgradeDays != null)
                {
                    upgradeDaysInt = Utils.ParseInt(upgradeDays.Trim());
                }
                // The comparison is done in seconds. For example, 366 days is 31,622,400 s, and
                // the release date must fall within that many seconds after the issue date.
                if (latestDate.subtract(issueDate, null).getLengthInSeconds() > 86400 * upgradeDaysInt)
                {
                    throw new LicenseException("The " + s1 + " does not cover upgrade to this Saxon version", 1);
                }


                // Check the licence covers the release date of this version
                var releaseDate = new Saxon.Hej.value.DateValue(Hej.str.BMPString.of(Hej.Version.getReleaseDate() + "Z"));
                String maintenanceDays = lprops.getProperty("MaintenanceDays");
                // The maintenance window defaults to the upgrade window when MaintenanceDays is
                // absent.
                int maintenanceDaysInt = upgradeDaysInt;
                if (maintenanceDays != null)
                {
                    maintenanceDaysInt = Utils.ParseInt(maintenanceDays.Trim());
                }
                if (releaseDate.subtract(issueDate, null).getLengthInSeconds() > 86400 * maintenanceDaysInt)
                {
                    throw new LicenseException("The " + s1 + " does not cover this Saxon maintenance release", 1);
                }
            }
            catch (Saxon.Ejava.io.UnsupportedEncodingException)
            {
                throw new LicenseException("License file uses windows-1252, which is an unsupported encoding",
                        2);
            }
            catch (IOException e)
            {
                // I/O failure while reading the text is reported as reason 3, the same reason as
                // "not found".
                throw new LicenseException(e.Message, 3);
            }
            catch (Hej.trans.XPathException)
            {
                // Unparseable Issued or release dates surface as an invalid licence (reason 2).
                throw new LicenseException("Invalid date in license file", 2);
            }
            return license;
        }

        private TextReader makeLineReader(TextReader reader)
        {
            return reader;
        }

        private static string readLine(TextReader reader)
        {
            return reader.ReadLine();
        }


        /// <summary>
        /// Return the serial number of the license
        /// </summary>
        /// <returns>the serial number of the license</returns>
        internal string getSerialNumber()
        {
            return primaryLicense.getFeature("Serial");
        }

        /// <summary>
        /// Convert a string of hex digits to a byte array
        /// </summary>
        /// <param name="hex">the hex digits</param>
        /// <returns>the corresponding data bytes</returns>
        protected internal static byte[] convertHexToBinary(String hex)
        {
            return Convert.FromHexString(hex);
        }

        /// <summary>
        /// Holds the information contained in a license as a Properties object
        /// </summary>
        protected internal class License
        {
            protected internal readonly Properties features;

            public License(Properties features)
            {
                this.features = features;

            }

            /// <summary>
            /// Ask how many days the license is valid for. Return 0 for a release or OEM license.
            /// Return a negative number if the license has expired. A return value of -1 indicates
            /// that there is no expiry date in the license.
            /// </summary>
            /// <returns>See above</returns>
            /// 
            internal int daysLeft()
            {
                String company = features.getProperty("Company");
                // OEM licences never expire, regardless of any Expiration entry.
                if (company != null && company.StartsWith("OEM"))
                {
                    return 0;
                }
                String expiryDate = features.getProperty("Expiration");
                if (expiryDate == null)
                {
                    return -1;
                }
                else if (expiryDate.Trim().Length == 0 || expiryDate.Contains("never"))
                {
                    return 0;
                }
                try
                {
                    var expireDate = new Saxon.Hej.value.DateValue(Hej.str.BMPString.of(expiryDate));
                    String evaluation = features.getProperty("Evaluation");
                    // secondsSinceEpoch is converted to milliseconds so that it can be compared
                    // with currentTimeMillis.
                    long expiryTime = (long)expireDate.toDateTime().secondsSinceEpoch() * 1000L;
                    long timeToExpiry = expiryTime - Saxon.Ejava.lang.System.currentTimeMillis();
                    // The time to expiry is divided into 5-minute (300,000 ms) slots. Every 151st
                    // slot suspends an evaluation licence and clears its features, so this method
                    // can throw even before expiry.
                    if ("yes".Equals(evaluation) && timeToExpiry / 300000 % 151 == 0)
                    {
                        // in some five-minute intervals an evaluation license is temporarily suspended
                        clearFeatures();
                        throw new LicenseException("Evaluation license temporarily suspended: please try again later",
                                1);
                    }
                    // Integer division truncates toward zero and one is added. For example, 36
                    // hours left gives 1 + 1 = 2 days. Up to one day past expiry gives 1 or 0,
                    // since truncation toward zero turns a negative part-day into 0.
                    return 1 + (int)(timeToExpiry / MS_A_DAY);
                }
                catch (Hej.trans.XPathException)
                {
                    // Once the properties are cleared, getFeature("Serial") below returns null, so
                    // the message shows "null" as the serial.
                    clearFeatures();
                    throw new LicenseException("Invalid expiry date found in license (serial " +
                            getFeature("Serial") + ")",
                            2);
                }

            }

            /// <summary>
            /// Return the value of a named feature from the license
            /// </summary>
            /// <param name="name">the name of the feature</param>
            /// <returns>the value of the feature</returns>
            /// 
            public string getFeature(string name)
            {
                // Reads take this lock. clearFeatures does not take it.
                lock(this) {
                    return features.getProperty(name);
                }
            }

            /// <summary>
            /// In case sensitive data may be loaded, ensure that this can't be accessed
            /// </summary>
            /// 
            public void clearFeatures()
            {
                if (features != null)
                {
                    features.clear();
                }
            }

        }

    }
}
