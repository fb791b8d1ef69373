using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.schema {


    /**
 * Object representing xs:wildcard. The object represents the intersection
 * of multiple xs:any and/or xs:anyAttribute items declared in a model group or attribute group definition.
 * <p>A wilcard is represented internally as a black list (a set of disallowed namespaces) or a whitelist
 * (a set of allowed namespaces); generally we choose the representation that is most compact. A black list
 * is also used if any of the namespaces in the white list is one of the special codes (##defined, ##targetNamespace, etc). </p>
 * <p>A wildcard may include a suppressed list. This doesn't appear in the usual list of constraints in the spec,
 * but it appears in the logic for determining Element Declarations Consistent, where a wildcard can never be more
 * restrictive than a specific names declaration. The suppressed list is represent here as an IntHashSet of fingerprints.</p>
 */

    public class Wildcard : SchemaStructure, UserSchemaComponent, SchemaComponent, SerializableSchemaComponent, Term
    {
        /// <summary>
        /// At most one of allowedNamespaces and disallowedNamespaces is expected to be non-null;
        /// both null means ##any. The empty string stands for no namespace (##local).
        /// </summary>
        private ISet<string> allowedNamespaces = null;
        private ISet<string> disallowedNamespaces = null;
        /// <summary>
        /// One of "skip", "lax" or "strict"; isNotStronger and compareStrength rank values by their
        /// position in the string "skip lax strict".
        /// </summary>
        private String processContents = "strict";
        private bool disallowsDefinedNames = false;
        private bool disallowsDefinedSiblings = false;
        /// <summary>
        /// Fingerprints of names excluded by notQName; stays null until the first name is added.
        /// </summary>
        private IntSet disallowedQNames;

        /**
         * Create a wildcard
         */

        public Wildcard()
        {

        }

        /**
         * Ask whether the component is inexpressible (because it represents multiple original declarations,
         * or it was created internally within the processor)
         *
         * @return true if the component is inexpressible
         */

        public bool isInexpressible()
        {
            return false;
        }

        /**
         * Determine whether this is a wildcard that allows any name (##any)
         * @return true if the wildcard is ##any
         */

        public bool allowsAny()
        {
            return allowedNamespaces == null && disallowedNamespaces == null;
        }

        /**
         * Specify that the namespace constraint is a list that allows no namespaces to be matched
         */

        public void setNoNamespacesAllowed()
        {
            // An empty whitelist is not the same as null: matches() then rejects every URI,
            // whereas null would allow any.
            allowedNamespaces = new HashSet<string>(3);
        }

        /**
         * Add a namespace (or special value such as ##local or ##targetNamespace) to the allowed namespace constraint
         *
         * @param namespace the namespace to be added, using special values as in the XSD schema (##local,
         *                  ##targetNamespace, etc)
         */

        public void addAllowedNamespace(string @namespace)
        {
            if (allowedNamespaces == null)
            {
                allowedNamespaces = new HashSet<string>(3);
            }
            allowedNamespaces.Add(@namespace);
        }

        /**
         * Add a namespace (or special value such as ##local or ##targetNamespace) to the disallowed namespace constraint
         *
         * @param namespace the namespace to be added, using special values as in the XSD schema (##local,
         *                  ##targetNamespace, etc)
         */

        public void addDisallowedNamespace(string @namespace)
        {
            if (disallowedNamespaces == null)
            {
                disallowedNamespaces = new HashSet<string>(3);
            }
            disallowedNamespaces.Add(@namespace);
        }

        /**
         * Get the list of disallowed namespaces (as defined in the XSD specification)
         * @return the set of disallowed namespace URIs
         */
        public ISet<string> getDisallowedNamespaces()
        {
            return this.disallowedNamespaces;
        }

        /**
         * Ask whether a given URI matches the wildcard constraint on namespaces
         *
         * @param uri the given namespace URI
         * @return true if the namespace constraint is satisfied
         */

        public bool matches(string uri)
        {
            // The whitelist is checked first and decides alone, so any blacklist is ignored while
            // a whitelist is present.
            if (allowedNamespaces != null)
            {
                return allowedNamespaces.Contains(uri);
            }
            return disallowedNamespaces == null || !disallowedNamespaces.Contains(uri);
        }


        /**
         * Ask whether an element or attribute name matches the wildcard constraints. This method does <b>not</b>
         * check that the name is available for matching, taking into account the value of the processContents attribute,
         * if the matching namespace is known, or whether the name is found in the available namespace. This method
         * checks only whether the name satisfies the constraints in the wildcard definition.
         *
         * @param name the element or attribute name
         * @param isElement true if matching an element name, false if matching an attribute name
         * @param config the Configuration for the XML Schema component
         * @param parentType the type in which this wildcard particle appears (null for top-level components)
         * @return true if the name matches the constraints for this wildcard
         */

        public bool matches(StructuredQName name, bool isElement, Configuration config, UserComplexType parentType)
        {
            // The name is turned into a NodeName so that all the overloads share one code path.
            NodeName nn = new FingerprintedQName(name, config.getNamePool());
            return matches(nn, isElement, config, parentType);
        }

        /**
         * Ask whether an element or attribute name matches the wildcard constraints. This method does <b>not</b>
         * check that the name is available for matching, taking into account the value of the processContents attribute,
         * if the matching namespace is known, or whether the name is found in the available namespace. This method
         * checks only whether the name satisfies the constraints in the wildcard definition.
         *
         * @param fp the fingerprint of the element or attribute name
         * @param isElement true if matching an element name, false if matching an attribute name
         * @param config the Configuration for the XML Schema component
         * @param parentType the type in which this wildcard particle appears (null for top-level components)
         * @return true if the name matches the constraints for this wildcard
         */

        public bool matches(int fp, bool isElement, Configuration config, UserComplexType parentType)
        {
            // The prefix is passed as empty; only the fingerprint and URI are used in matching.
            NodeName nn = new CodedName(fp, "", config.getNamePool());
            return matches(nn, isElement, config, parentType);
        }

        /**
         * Ask whether an element or attribute name matches the wildcard constraints. This method does <b>not</b>
         * check that the name is available for matching, taking into account the value of the processContents attribute,
         * if the matching namespace is known, or whether the name is found in the available namespace. This method
         * checks only whether the name satisfies the constraints in the wildcard definition.
         *
         * @param name the element or attribute name
         * @param isElement true if matching an element name, false if matching an attribute name
         * @param config the Configuration for the XML Schema component
         * @param parentType the type in which this wildcard particle appears (null for top-level components)
         * @return true if the name matches the constraints for this wildcard
         */

        public bool matches(NodeName name, bool isElement, Configuration config, UserComplexType parentType)
        {
            // This first test looks up the value -1, not the fingerprint of the name, so the real
            // exclusion check is the block below.
            int fp = -1;
            if (disallowedQNames != null && disallowedQNames.contains(fp))
            {
                return false;
            }

            if (disallowedQNames != null)
            {
                // The fingerprint is obtained only when a check needs it, and is reused by the
                // ##defined test.
                fp = name.obtainFingerprint(config.getNamePool());
                if (disallowedQNames.contains(fp))
                {
                    return false;
                }
            }

            if (disallowsDefinedNames)
            {
                if (fp == -1)
                {
                    fp = name.obtainFingerprint(config.getNamePool());
                }
                // Only global declarations known to the configuration count as defined, so local
                // declarations do not exclude a name here.
                object decl = isElement ? config.getElementDeclaration(fp) : config.getAttributeDeclaration(fp);
                if (decl != null)
                {
                    return false;
                }
            }

            // Siblings can only be checked when a parent type is supplied; for top-level wildcards
            // (null parentType) ##definedSibling has no effect.
            if (parentType != null && disallowsDefinedSiblings)
            {
                // Gather any permitted children from the parent type, including those of its ancestors
                IntHashSet children = new IntHashSet();
                try
                {
                    parentType.gatherAllPermittedChildren(children, true);
                }
                catch (SchemaException e)
                {
                    // A schema error at this point is wrapped as an unchecked exception because
                    // matching has no checked error channel.
                    throw new IllegalStateException(e);
                }
                // getFingerprint is used here rather than obtainFingerprint, so a name not yet in
                // the name pool is compared by whatever fingerprint it already holds.
                if (children.contains(name.getFingerprint()))
                {
                    return false;
                }
            }

            if (allowedNamespaces != null)
            {
                return allowedNamespaces.Contains(name.getURI());
            }
            return disallowedNamespaces == null || !disallowedNamespaces.Contains(name.getURI());
        }

        /**
         * Ask for the first reason why an element or attribute name fail to match the wildcard constraints. This method does <b>not</b>
         * check that the name is available for matching, taking into account the value of the processContents attribute,
         * if the matching namespace is known, or whether the name is found in the available namespace. This method
         * checks only whether the name satisfies the constraints in the wildcard definition.
         *
         * @param nn the element or attribute name
         * @param isElement true if matching an element name, false if matching an attribute name
         * @param config the Configuration for the XML Schema component
         * @param parentType the type in which this wildcard particle appears (null for top-level components)
         * @return the first explanation found as to why the name fails to match the constraints for this wildcard, or null
         * if it is not known to fail.
         */
        public string reasonForNonMatch(NodeName nn, bool isElement, Configuration config, UserComplexType parentType)
        {
            // The checks run in the same order as in matches(NodeName...), so the reason returned
            // is the first rule that rejects the name.
            int fp = nn.obtainFingerprint(config.getNamePool());
            if (disallowedQNames != null && disallowedQNames.contains(fp))
            {
                return "The name is in the list of disallowed QNames for the wildcard. ";
            }

            if (disallowsDefinedNames)
            {
                object decl = isElement ? config.getElementDeclaration(fp) : config.getAttributeDeclaration(fp);
                if (decl != null)
                {
                    return "There is a global " + (isElement ? "element" : "attribute") +
                        " declaration for the name, and the wildcard specifies notQName='##defined'. ";
                }
            }

            if (parentType != null && disallowsDefinedSiblings)
            {
                // Gather any permitted children from the parent type, including those of its ancestors
                IntHashSet children = new IntHashSet();
                try
                {
                    parentType.gatherAllPermittedChildren(children, true);
                }
                catch (SchemaException e)
                {
                    throw new IllegalStateException(e);
                }
                if (children.contains(nn.getFingerprint()))
                {
                    return "The wildcard disallows defined siblings, and the name is a permitted sibling. ";
                }
            }

            // A null result means the namespace constraint is met and no earlier check failed, so
            // the name matches.
            string uri = nn.getURI();
            if (allowedNamespaces != null)
            {
                if (allowedNamespaces.Contains(uri))
                {
                    return null;
                }
                else
                {
                    return "The name is not in one of the permitted namespaces for the wildcard. ";
                }
            }
            if (disallowedNamespaces != null && disallowedNamespaces.Contains(uri))
            {
                // The wording depends on the count; for example a blacklist holding two URIs gives
                // "one of the disallowed namespaces".
                return "The name is in " + (disallowedNamespaces.Count == 1 ? "the disallowed namespace" :
                                                "one of the disallowed namespaces") +
                    " for the wildcard. ";
            }

            return null;
        }

        /**
         * Test whether the wilcard specifically disallows a given fingerprint
         *
         * @param fingerprint the required fingerprint
         * @return true if this wildcard explicitly suppresses this element or attribute
         */

        public bool disallowsQName(int fingerprint)
        {
            return disallowedQNames != null && disallowedQNames.contains(fingerprint);
        }


        /**
         * Determine the complete set of namespaces explicitly allowed by this Wildcard.
         */

        public ISet<string> getAllowedNamespaces()
        {
            return allowedNamespaces;
        }

        /**
         * Get the process contents property ("strict", "lax", or "skip")
         *
         * @return the process contents property
         */

        public String getProcessContents()
        {
            return processContents;
        }

        /**
         * Set the process contents property ("strict", "lax", or "skip")
         *
         * @param process the process contents property
         */

        public void setProcessContents(String process)
        {
            processContents = process;
        }

        /**
         * Set the notDefined property, causing the constraint to exclude any names that are defined as element or attribute
         * names (##defined)
         *
         * @param disallow set to true to disallow defined names
         */

        public void setDisallowDefinedNames(bool disallow)
        {
            disallowsDefinedNames = disallow;
        }

        /**
         * Ask whether the ##defined property is set on this wildcard
         *
         * @return true if defined names are disallowed
         */

        public bool isDisallowDefinedNames()
        {
            return disallowsDefinedNames;
        }

        /**
         * Set the notDefinedSiblings property, causing the constraint to exclude any names that are defined as element names
         * within the same structure (##definedSibling)
         *
         * @param disallow set to true to disallow defined names
         */

        public void setDisallowDefinedSiblings(bool disallow)
        {
            disallowsDefinedSiblings = disallow;
        }

        /**
         * Ask whether the ##definedSiblings property is set on this wildcard
         *
         * @return true if siblings with defined names are disallowed
         */

        public bool isDisallowDefinedSiblings()
        {
            return disallowsDefinedSiblings;
        }

        /**
         * Add a QName to the list of disallowed QNames
         *
         * @param fingerprint the fingerprint of the QName to be disallowed
         */

        public void addDisallowedQName(int fingerprint)
        {
            if (disallowedQNames == null)
            {
                disallowedQNames = new IntHashSet(10);
            }
            disallowedQNames.add(fingerprint);
        }

        /**
         * Ask whether a given qname is in the list of disallowed names (as determined by the notQName
         * constraint)
         *
         * @param fingerprint the given qname
         * @return true if the qname is in the disallowed list
         */
        public bool isDisallowedQName(int fingerprint)
        {
            return disallowedQNames != null && disallowedQNames.contains(fingerprint);
        }

        /// <summary>
        /// A wildcard has no constraints of its own to check at compile time, so it always reports
        /// itself valid.
        /// </summary>
        public override bool validate(SchemaCompiler compiler)
        {
            return true;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder(64);
            // The blacklist is tested first, so when both sets are present the result reads
            // "not{...}".
            if (disallowedNamespaces != null)
            {
                sb.append("not{");
                appendNamespaces(disallowedNamespaces, sb);
                sb.append("}");
            }
            else if (allowedNamespaces != null)
            {
                sb.append("anyOf{");
                appendNamespaces(allowedNamespaces, sb);
                sb.append("}");
            }
            else
            {
                sb.append("any");
            }

            if (disallowsDefinedSiblings && disallowedQNames != null)
            {
                sb.append(" except defined siblings and other specific names");
            }
            else if (disallowsDefinedSiblings)
            {
                sb.append(" except defined siblings");
            }
            else if (disallowedQNames != null)
            {
                // Only the number of excluded names is reported, which avoids needing a name pool
                // to print them.
                int c = disallowedQNames.size();
                if (c == 1)
                {
                    sb.append(" except one specific name");
                }
                else
                {
                    sb.append(" except " + c + " specific names");
                }
            }

            return sb.ToString();
        }

        private void appendNamespaces(ISet<string> namespaces, StringBuilder sb)
        {
            if (namespaces == null)
            {
                return;
            }
            IEnumerator<string> iter = namespaces.GetEnumerator();
            bool first = true;
            while (iter.MoveNext())
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.append(' ');
                }
                string uri = iter.Current;
                // The empty namespace URI is written as "##local" so that it stays visible in the
                // space-separated list.
                sb.append(uri.Length == 0 ? "##local" : uri);
            }
        }

        private String listOfNamespaces(ISet<string> namespaces)
        {
            if (namespaces == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(64);
            appendNamespaces(namespaces, sb);
            return sb.ToString();
        }

        /**
         * Determine if this Wildcard is a subset of another one, according to the
         * rules of "intensional subset" in the specification
         * @param sup the other wildcard (the superset)
         * @param pool the namepool (for translating disallowedQNames from int to QName format)
         * @return true if this wildcard is a subset of the other wildcard
         */

        public bool isSubset(Wildcard sup, NamePool pool)
        {

            // Subset here means: the namespace constraint is covered, every name excluded by sup
            // is excluded here or out of this wildcard's namespaces, and ##defined is at least as
            // strict.
            if (!isNamespaceSubset(sup))
            {
                return false;
            }
            if (sup.disallowedQNames != null)
            {
                IntIterator iter = sup.disallowedQNames.iterator();
                while (iter.hasNext())
                {
                    int next = iter.next();
                    string uri = pool.getURI(next);
                    // A name that sup excludes spoils the subset only if this wildcard would still
                    // accept it.
                    if (matches(uri) && !disallowsQName(next))
                    {
                        return false;
                    }
                }
            }
            if (sup.disallowsDefinedNames && !disallowsDefinedNames)
            {
                return false;
            }
            return true;
        }

        private bool isNamespaceSubset(Wildcard sup)
        {
            // sup is ##any, so every namespace constraint is a subset of it.
            if (sup.allowedNamespaces == null && sup.disallowedNamespaces == null)
            {
                return true;
            }
            if (sup.allowedNamespaces != null && allowedNamespaces != null)
            {
                // Whitelist within whitelist: every namespace allowed here must also be allowed by
                // sup.
                return allowedNamespaces.All(t => sup.allowedNamespaces.Contains(t));
            }
            if (allowedNamespaces != null && sup.disallowedNamespaces != null)
            {
                // Whitelist against blacklist: none of our allowed namespaces may be among those
                // sup disallows.
                return Collections.disjoint(allowedNamespaces, sup.disallowedNamespaces);
            }
            if (sup.disallowedNamespaces != null && disallowedNamespaces != null)
            {
                // Blacklist against blacklist: we must disallow at least everything sup disallows.
                return sup.disallowedNamespaces.All(t => disallowedNamespaces.Contains(t));
            }
            // A blacklist can never be a subset of a whitelist here, and neither can ##any when
            // sup is restricted.
            return false;
        }

        /**
         * Determine if this Wildcard overlaps another one, that is, if the two wildcards have a common member
         * @param other the other wildcard
         * @return true if the two wildcards intersect
         */

        public bool overlaps(Wildcard other)
        {
            if (allowedNamespaces == null && disallowedNamespaces == null)
            {
                return true; // this wildcard is ##any
            }
            if (other.allowedNamespaces == null && other.disallowedNamespaces == null)
            {
                return true; // other wildcard is ##any
            }
            if (disallowedNamespaces != null && other.disallowedNamespaces != null)
            {
                // Two blacklists always share the infinitely many namespaces that neither of them
                // lists.
                return true; // the two blacklists are guaranteed to overlap in the "" namespace (XSD 1.1 only)
            }
            if (disallowedNamespaces != null && other.allowedNamespaces != null)
            {
                // wildcards overlap unless other contains a subset of the blacklist
                return !other.allowedNamespaces.All(t => disallowedNamespaces.Contains(t));
            }
            if (other.disallowedNamespaces != null && allowedNamespaces != null)
            {
                // wildcards overlap unless this contains a subset of the blacklist
                return !allowedNamespaces.All(t => other.disallowedNamespaces.Contains(t));
            }
            // both are whitelists
            return allowedNamespaces == null || other.allowedNamespaces == null ||
                   !Collections.disjoint(allowedNamespaces, other.allowedNamespaces);
        }

        /**
         * Determine if one processContents attribute refers to a stronger or weaker wildcard
         * @param str1 the value of the first processContents attribute
         * @param str2 the value of the second processContents attribute
         * @return true if the first processContents value is "not stronger than" the second,
         * meaning, it's the same or it's weaker.
         */

        public static bool isNotStronger(String str1, String str2)
        {
            // An unknown value gets index -1 and so ranks weaker than "skip".
            String list = "skip lax strict";
            int i = list.IndexOf(str1);
            int j = list.IndexOf(str2);
            return i <= j;
        }

        /**
         * Compare two wildcards as to which is more strict. Processing is "strict" if validation
         * is required to be performed against a schema declaration. Processing is "lax" if validation
         * is performed only if a schema is available, and "skip" if no validation is performed.
         *
         * @param other the object to be compared
         * @return a negative value if this wildcard is less strict than the other, zero if equally strict,
         * a positive value if it is stricter
         */

        public int compareStrength(Wildcard other)
        {
            String list = "skip lax strict";
            int i = list.IndexOf(processContents);
            int j = list.IndexOf(other.processContents);
            // For example "lax" (index 5) against "strict" (index 9) gives a negative result,
            // meaning less strict.
            return i.CompareTo(j);
        }

        /**
         * Make an intersection of two Wildcard objects.
         *
         * @param wat1 the first Wildcard
         * @param wat2 the second Wildcard
         * @param pool the effective NamePool (needed to map disallowed QNames to expanded names)
         * @return the intersection of the two wildcards (WAT) objects
         * @throws IllegalStateException if a wildcard is invalid
         */

        public static Wildcard makeIntersection(Wildcard wat1, Wildcard wat2, NamePool pool)
        {
            ISet<string> allow1 = wat1.getAllowedNamespaces();
            ISet<string> allow2 = wat2.getAllowedNamespaces();
            ISet<string> disallow1 = wat1.getDisallowedNamespaces();
            ISet<string> disallow2 = wat2.getDisallowedNamespaces();

            // The result takes processContents, configuration and location from wat1 only; wat2's
            // processContents is ignored.
            Wildcard result = new Wildcard();
            result.setConfiguration(wat1.getConfiguration());
            result.setProcessContents(wat1.getProcessContents());
            result.setLocator(wat1);

            if (allow1 != null && allow2 != null)
            {
                // both whitelists: result is whitelist
                result.allowedNamespaces = intersection(allow1, allow2);
            }
            else if (disallow1 != null && disallow2 != null)
            {
                // both blacklists: result is blacklist
                result.disallowedNamespaces = union(disallow1, disallow2);
            }
            else if (allow1 == null && disallow1 == null)
            {
                result.allowedNamespaces = allow2;
                result.disallowedNamespaces = disallow2;
            }
            else if (allow2 == null && disallow2 == null)
            {
                result.allowedNamespaces = allow1;
                result.disallowedNamespaces = disallow1;
            }
            else if (allow1 != null && disallow2 != null)
            {
                result.allowedNamespaces = difference(allow1, disallow2);
            }
            else if (allow2 != null && disallow1 != null)
            {
                result.allowedNamespaces = difference(allow2, disallow1);
            }
            else
            {
                throw new IllegalStateException("Invalid wildcard");
            }
            // An empty blacklist excludes nothing, so it is reset to null to mean ##any.
            if (result.disallowedNamespaces != null && result.disallowedNamespaces.Count == 0)
            {
                result.disallowedNamespaces = null;
            }

            // Compute intersections of exclusion lists.

            if (wat1.disallowedQNames != null)
            {
                // An excluded name is kept only if the other wildcard would otherwise admit its
                // namespace; otherwise the namespace constraint already removes it.
                IntIterator iter = wat1.disallowedQNames.iterator();
                while (iter.hasNext())
                {
                    int q = iter.next();
                    string uri = pool.getURI(q);
                    if (wat2.matches(uri))
                    {
                        result.addDisallowedQName(q);
                    }
                }
            }
            if (wat2.disallowedQNames != null)
            {
                IntIterator iter = wat2.disallowedQNames.iterator();
                while (iter.hasNext())
                {
                    int q = iter.next();
                    string uri = pool.getURI(q);
                    if (wat1.matches(uri))
                    {
                        result.addDisallowedQName(q);
                    }
                }
            }
            // The intersection is as strict as the stricter side, so ##defined is kept if either
            // side sets it.
            if (wat1.disallowsDefinedNames || wat2.disallowsDefinedNames)
            {
                result.disallowsDefinedNames = true;
            }

            return result;
        }

        /**
         * Make a union of two Wildcard objects.
         *
         * @param wat1 the first Wildcard
         * @param wat2 the second Wildcard
         * @param pool the effective NamePool (needed to map disallowed QNames to expanded names)
         * @return the union of the two wildcards (WAT) objects
         * @throws IllegalStateException if a wildcard is invalid
         */

        public static Wildcard makeUnion(Wildcard wat1, Wildcard wat2, NamePool pool)
        {
            ISet<string> allow1 = wat1.getAllowedNamespaces();
            ISet<string> allow2 = wat2.getAllowedNamespaces();
            ISet<string> disallow1 = wat1.getDisallowedNamespaces();
            ISet<string> disallow2 = wat2.getDisallowedNamespaces();

            Wildcard result = new Wildcard();
            result.setConfiguration(wat1.getConfiguration());
            result.setProcessContents(wat1.getProcessContents());
            result.setLocator(wat1);

            if (allow1 != null && allow2 != null)
            {
                // both whitelists: result is whitelist
                result.allowedNamespaces = union(allow1, allow2);
            }
            else if (disallow1 != null && disallow2 != null)
            {
                // both blacklists: result is blacklist
                result.disallowedNamespaces = intersection(disallow1, disallow2);
            }
            else if (allow1 == null && disallow1 == null)
            {
                result.allowedNamespaces = null;
                result.disallowedNamespaces = null;
            }
            else if (allow2 == null && disallow2 == null)
            {
                result.allowedNamespaces = null;
                result.disallowedNamespaces = null;
            }
            else if (allow1 != null && disallow2 != null)
            {
                // A whitelist united with a blacklist leaves a blacklist of the namespaces that
                // the whitelist does not allow back in.
                result.disallowedNamespaces = difference(disallow2, allow1);
            }
            else if (allow2 != null && disallow1 != null)
            {
                result.disallowedNamespaces = difference(disallow1, allow2);
            }
            else
            {
                throw new IllegalStateException("Invalid wildcard");
            }
            // An empty whitelist is kept as an empty set, so "allow nothing" stays distinct from ##any; it
            // can only come from two empty whitelists.
            if (result.allowedNamespaces != null && result.allowedNamespaces.Count == 0)
            {
                result.setNoNamespacesAllowed();
            }
            if (result.disallowedNamespaces != null && result.disallowedNamespaces.Count == 0)
            {
                result.disallowedNamespaces = null;
            }

            // Add to each exclusion list all those QNames who match the constraint of the other wildcard

            if (wat1.disallowedQNames != null)
            {
                IntIterator iter = wat1.disallowedQNames.iterator();
                while (iter.hasNext())
                {
                    int q = iter.next();
                    string uri = pool.getURI(q);
                    // A name stays excluded in the union only if the other wildcard also rejects
                    // it, either by namespace or by its own exclusion.
                    if (!wat2.matches(uri) || wat2.disallowsQName(q))
                    {
                        result.addDisallowedQName(q);
                    }
                }
            }
            if (wat2.disallowedQNames != null)
            {
                IntIterator iter = wat2.disallowedQNames.iterator();
                while (iter.hasNext())
                {
                    int q = iter.next();
                    string uri = pool.getURI(q);
                    if (!wat1.matches(uri) || wat1.disallowsQName(q))
                    {
                        result.addDisallowedQName(q);
                    }
                }
            }
            // The union excludes defined names only when both sides do.
            if (wat1.disallowsDefinedNames && wat2.disallowsDefinedNames)
            {
                result.disallowsDefinedNames = true;
            }

            return result;
        }

        private static ISet<string> union(ISet<string> a, ISet<string> b)
        {
            // The capacity a.Count + b.Count is an upper bound on the size; duplicates simply
            // collapse.
            ISet<string> r = new HashSet<string>(a.Count + b.Count);
            foreach (string t in a)
            {
                r.Add(t);
            }
            foreach (string t in b)
            {
                r.Add(t);
            }
            return r;
        }

        private static ISet<string> intersection(ISet<string> a, ISet<string> b)
        {
            ISet<string> r = new HashSet<string>();
            foreach (string t in a)
            {
                if (b.Contains(t))
                {
                    r.Add(t);
                }
            }
            return r;
        }

        private static ISet<string> difference(ISet<string> a, ISet<string> b)
        {
            ISet<string> r = new HashSet<string>();
            foreach (string t in a)
            {
                if (!b.Contains(t))
                {
                    r.Add(t);
                }
            }
            return r;
        }

        public void serialize(SchemaModelSerializer serializer)
        {

            serializer.startElement("wildcard");
            serializer.emitAttribute("id", serializer.getId(this, true));
            serializer.emitAttribute("processContents", getProcessContents());
            // The constraint is written as "any", "not" or "enumeration", using the same
            // whitelist-before-blacklist logic as matches().
            if (allowedNamespaces == null)
            {
                if (disallowedNamespaces == null)
                {
                    serializer.emitAttribute("constraint", "any");
                }
                else
                {
                    serializer.emitAttribute("constraint", "not");
                    serializer.emitAttribute("namespaces", listOfNamespaces(disallowedNamespaces));
                }
            }
            else
            {
                serializer.emitAttribute("constraint", "enumeration");
                serializer.emitAttribute("namespaces", listOfNamespaces(allowedNamespaces));
            }
            StringBuilder sb = new StringBuilder(100);
            if (disallowsDefinedNames)
            {
                sb.append("##defined ");
            }
            if (disallowsDefinedSiblings)
            {
                sb.append("##definedSibling ");
            }
            // Excluded names are written in Clark notation, space-separated, in the same notQName
            // attribute as the ##defined and ##definedSibling tokens.
            if (disallowedQNames != null && !disallowedQNames.isEmpty())
            {
                NamePool pool = getConfiguration().getNamePool();
                IntIterator iter = disallowedQNames.iterator();
                while (iter.hasNext())
                {
                    int fp = iter.next();
                    string clarkName = pool.getClarkName(fp);
                    sb.append(clarkName);
                    sb.append(' ');
                }
            }
            if (sb.length() > 0)
            {
                // Every token is appended with a trailing space, so the last one is cut off; the
                // attribute is left out entirely when there are no tokens.
                sb.setLength(sb.length() - 1); // remove trailing space
                serializer.emitAttribute("notQName", sb.ToString());
            }
            serializer.endElement();
        }

        /**
         * Return the schema component (or XDM representation of the component) that underlies the
         * schema-aware item
         *
         * @return a Function (in the XDM data model) representing the underlying schema component
         */

        public override Function getComponentAsFunction()
        {
            Wildcard thisWildcard = this;
            return new CallableFunction(1,
            new CallableDelegate(delegate (XPathContext context, Sequence[] arguments)
            {
                // The argument names a property of the component; unknown names give an empty
                // sequence.
                var names = arguments[0].head().getStringValue();
                switch (names) {
                    case "class":
                        return StringValue.bmp("Wildcard");

                    case "implementation":
                        return new ObjectValue<Wildcard>(thisWildcard);

                    case "namespace constraint":
                        // The namespace constraint is given back as a function of its own, with
                        // the same property-name lookup.
                        CallableDelegate d = new CallableDelegate(delegate (XPathContext context1, Sequence[] arguments1)
                            {
                                var names1 = arguments1[0].head().getStringValue();
                                switch (names1) {
                                    case "class":
                                        return StringValue.bmp("Namespace Constraint");
                                    case "variety":
                                        if (allowsAny()) {
                                            return StringValue.bmp("any");
                                        }
                                        if (allowedNamespaces != null) {
                                            return StringValue.bmp("enumeration");
                                        }
                                        return StringValue.bmp("not");

                                    case "namespaces":
                                        if (allowsAny()) {
                                            return EmptySequence.getInstance();
                                        } else {
                                            // Whitelist or blacklist URIs are returned as
                                            // xs:anyURI values; the variety property tells the
                                            // caller which list it is.
                                            var q = allowedNamespaces != null ? allowedNamespaces : disallowedNamespaces;
                                            IList<AtomicValue> values = new List<AtomicValue>(q.Count);
                                            foreach (var r in q)
                                            {
                                                AtomicValue uriVal = new AnyURIValue(r);
                                                values.Add(uriVal);
                                            }
                                            return new AtomicArray(values);
                                        }

                                    case "disallowed names":
                                        IList<AtomicValue> qnames = new List<AtomicValue>();
                                        if (disallowsDefinedNames) {
                                            AtomicValue uriVal = StringValue.bmp("defined");
                                            qnames.Add(uriVal);
                                        }
                                        if (disallowsDefinedSiblings) {
                                            AtomicValue uriVal = StringValue.bmp("definedSiblings");
                                            qnames.Add(uriVal);
                                        }
                                        if (disallowedQNames != null) {
                                            NamePool pool = getConfiguration().getNamePool();
                                            IntIterator iter = disallowedQNames.iterator();
                                            while (iter.hasNext()) {
                                                int fp = iter.next();
                                                string uri = pool.getURI(fp);
                                                string local = pool.getLocalName(fp);
                                                // The QNames are built with an empty prefix, since
                                                // only a fingerprint is stored.
                                                QNameValue qnameVal = new QNameValue("", uri, local);
                                                qnames.Add(qnameVal);
                                            }
                                        }

                                        return new AtomicArray(qnames);
                                    default:
                                        return EmptySequence.getInstance();
                                }
                            }
                        );
                        return new CallableFunction(1, d,
                            SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
                    
                    case "process contents":
                        return new StringValue(getProcessContents());
                    
                    default:
                        return EmptySequence.getInstance();
                }
            }), SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }
    }
}
