// Plain stand-in for the core engine's NamePool: a real table giving integer fingerprints to (URI, local name) pairs.
using System.Collections.Generic;

namespace Saxon.Hej.om
{
    /// <summary>
    /// Allocates fingerprints to expanded names. Standard names keep the numbers fixed in StandardNames;
    /// other names get numbers from 1024 upwards, in order of first request.
    /// </summary>
    public class NamePool
    {
        private const int FIRST_USER_FINGERPRINT = 1024;

        private readonly object lockObject = new object();
        private readonly Dictionary<StructuredQName, int> fingerprints = new Dictionary<StructuredQName, int>();
        private readonly List<StructuredQName> names = new List<StructuredQName>();

        /// <summary>Returns the fingerprint of the name, allocating one if it has none yet.</summary>
        public int allocateFingerprint(string uri, string local)
        {
            uri = uri ?? "";
            int fp = StandardNames.getFingerprint(uri, local);
            if (fp >= 0)
            {
                return fp;
            }
            StructuredQName key = new StructuredQName("", uri, local);
            lock (lockObject)
            {
                if (fingerprints.TryGetValue(key, out fp))
                {
                    return fp;
                }
                fp = FIRST_USER_FINGERPRINT + names.Count;
                names.Add(key);
                fingerprints[key] = fp;
                return fp;
            }
        }

        /// <summary>Allocates a fingerprint for a name written as {uri}local.</summary>
        public int allocateClarkName(string expandedName)
        {
            StructuredQName qn = StructuredQName.fromClarkName(expandedName);
            return allocateFingerprint(qn.getURI(), qn.getLocalPart());
        }

        /// <summary>Returns the fingerprint of the name, or -1 if it has not been allocated.</summary>
        public int getFingerprint(string uri, string localName)
        {
            uri = uri ?? "";
            int fp = StandardNames.getFingerprint(uri, localName);
            if (fp >= 0)
            {
                return fp;
            }
            lock (lockObject)
            {
                return fingerprints.TryGetValue(new StructuredQName("", uri, localName), out fp) ? fp : -1;
            }
        }

        /// <summary>The name (with no prefix, except for standard names) for a fingerprint.</summary>
        private StructuredQName getUnprefixedQName(int fingerprint)
        {
            int fp = fingerprint & 0xfffff;
            if (fp < FIRST_USER_FINGERPRINT)
            {
                StructuredQName sq = StandardNames.getStructuredQName(fp);
                if (sq == null)
                {
                    throw new System.ArgumentException("Unknown fingerprint " + fp);
                }
                return sq;
            }
            lock (lockObject)
            {
                int index = fp - FIRST_USER_FINGERPRINT;
                if (index >= names.Count)
                {
                    throw new System.ArgumentException("Unknown fingerprint " + fp);
                }
                return names[index];
            }
        }

        public StructuredQName getStructuredQName(int fingerprint)
        {
            return getUnprefixedQName(fingerprint);
        }

        public string getURI(int fingerprint)
        {
            return getUnprefixedQName(fingerprint).getURI();
        }

        public string getLocalName(int fingerprint)
        {
            return getUnprefixedQName(fingerprint).getLocalPart();
        }

        public string getDisplayName(int fingerprint)
        {
            return getUnprefixedQName(fingerprint).getDisplayName();
        }

        public string getClarkName(int fingerprint)
        {
            return getUnprefixedQName(fingerprint).getClarkName();
        }

        public string getEQName(int fingerprint)
        {
            return getUnprefixedQName(fingerprint).getEQName();
        }

        /// <summary>A conventional prefix for the URI, or null: this pool records no prefixes, so only
        /// the XML namespace (always "xml") has one.</summary>
        public string suggestPrefixForURI(string uri)
        {
            return uri == Saxon.Hej.lib.NamespaceConstant.XML ? "xml" : null;
        }
    }
}
