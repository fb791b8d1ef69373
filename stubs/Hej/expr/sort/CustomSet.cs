// Plain stand-in for the core engine's CustomSet class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a set whose members are compared with a given equality matcher.</summary>
    public class CustomSet<T>
    {
        private readonly HashSet<T> members;

        public CustomSet(IEqualityComparer<T> matcher)
        {
            members = new HashSet<T>(matcher);
        }

        /// <summary>Adds the value; false if an equal value was already there.</summary>
        public bool add(T value)
        {
            return members.Add(value);
        }

        public bool contains(T value)
        {
            return members.Contains(value);
        }
    }
}
