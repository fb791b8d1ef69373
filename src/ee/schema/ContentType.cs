/*
 * Plain holder for a content type's variety, particle, open-content wildcard and mode, and
 * simple-content type; fields are public.
 */
using System;

using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema {
    public class ContentType {
        public int variety;
        public Particle particle = null;
        public Wildcard openContentWildcard = null;
        public String openContentMode = null;
        public SimpleType simpleTypeDefinition = null; // applicable to a simpleContent type only
    }
}
