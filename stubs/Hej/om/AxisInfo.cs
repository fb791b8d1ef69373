// Plain stand-in for the core engine's AxisInfo: the XPath axis numbers and their fixed properties.
using System;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Hej.om
{
    /// <summary>Axis numbers and tables describing each axis.</summary>
    public static class AxisInfo
    {
        public const int ANCESTOR = 0;
        public const int ANCESTOR_OR_SELF = 1;
        public const int ATTRIBUTE = 2;
        public const int CHILD = 3;
        public const int DESCENDANT = 4;
        public const int DESCENDANT_OR_SELF = 5;
        public const int FOLLOWING = 6;
        public const int FOLLOWING_SIBLING = 7;
        public const int NAMESPACE = 8;
        public const int PARENT = 9;
        public const int PRECEDING = 10;
        public const int PRECEDING_SIBLING = 11;
        public const int SELF = 12;
        public const int PRECEDING_OR_ANCESTOR = 13;

        /// <summary>The XPath name of each axis, indexed by axis number.</summary>
        public static readonly string[] axisName = {
            "ancestor", "ancestor-or-self", "attribute", "child", "descendant", "descendant-or-self",
            "following", "following-sibling", "namespace", "parent", "preceding", "preceding-sibling",
            "self", "preceding-or-ancestor"
        };

        /// <summary>True for axes that deliver nodes in document order.</summary>
        public static readonly bool[] isForwards = {
            false, false, true, true, true, true, true, true, true, true, false, false, true, false
        };

        /// <summary>The principal node kind of each axis (attribute, namespace or element).</summary>
        public static readonly short[] principalNodeType = {
            Type.ELEMENT, Type.ELEMENT, Type.ATTRIBUTE, Type.ELEMENT, Type.ELEMENT, Type.ELEMENT,
            Type.ELEMENT, Type.ELEMENT, Type.NAMESPACE, Type.ELEMENT, Type.ELEMENT, Type.ELEMENT,
            Type.ELEMENT, Type.ELEMENT
        };

        /// <summary>The axis number for an axis name.</summary>
        public static int getAxisNumber(string name)
        {
            int index = Array.IndexOf(axisName, name);
            if (index < 0)
            {
                throw new ArgumentException("Unknown axis name: " + name);
            }
            return index;
        }

        /// <summary>True if the axis can never select anything when starting from a node of this kind.</summary>
        public static bool isAlwaysEmpty(int axis, int nodeKind)
        {
            bool leaf = nodeKind == Type.ATTRIBUTE || nodeKind == Type.NAMESPACE || nodeKind == Type.TEXT
                || nodeKind == Type.COMMENT || nodeKind == Type.PROCESSING_INSTRUCTION;
            switch (axis)
            {
                case ATTRIBUTE:
                case NAMESPACE:
                    return nodeKind != Type.ELEMENT;
                case CHILD:
                case DESCENDANT:
                    return leaf;
                case FOLLOWING_SIBLING:
                case PRECEDING_SIBLING:
                    return nodeKind == Type.DOCUMENT || nodeKind == Type.ATTRIBUTE || nodeKind == Type.NAMESPACE;
                case PARENT:
                case ANCESTOR:
                case FOLLOWING:
                case PRECEDING:
                case PRECEDING_OR_ANCESTOR:
                    return nodeKind == Type.DOCUMENT;
                default:
                    return false;
            }
        }
    }
}
