/*
 * Extends the PE style node factory so that stylesheet compilation receives Enterprise-edition
 * objects: an EE accumulator registry and an EE principal stylesheet module built around the
 * package node. The constructor hands the configuration and compilation to the base class
 * unchanged, and each factory method returns a fresh instance on every call.
 */
using System;
using Saxon.Eej.ee.serialize;
using Saxon.Eej.ee.style;
using Saxon.Eej.ee.trace;
using Saxon.Eej.ee.trans;
using Saxon.Eej.ee.type;
using Saxon.Eej.ee.validate;
using Saxon.Eej.type;
using Saxon.Hej.expr.visit;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr;
using Saxon.Hej.type;
using Saxon.Hej.expr.accum;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.sax;
using Saxon.Ejavax.xml.transform.dom;
using Saxon.Ejava.util;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Hej.util;
using Saxon.Eej.ee.stream;
using Saxon.Hej;
using Saxon.Eej.ee.pattern;
using Saxon.Hej.pattern;
using Saxon.Eej.ee.expr;
using Saxon.Eej.ee.expr.sort;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.expr.flwor;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions.hof;
using Saxon.Hej.ma.map;
using Saxon.Hej.ma.trie;
using Saxon.Hej.om;
using Saxon.Hej.sort;
using Saxon.Hej.z;
using Saxon.Hej.functions.registry;
using Saxon.Hej.style;
using Saxon.Eej.config.pe;

namespace Saxon.Eej.ee.config
{
	public class StyleNodeFactoryEE : StyleNodeFactoryPE
	{

        public StyleNodeFactoryEE(Configuration config, Compilation compilation)
            : base(config, compilation)
        {

        }
		
		/// <summary>
		/// The return type is narrowed to AccumulatorRegistryEE, so code holding this factory gets
		/// the EE type without a cast.
		/// </summary>
		public override AccumulatorRegistryEE makeAccumulatorManager()
		{
			return new AccumulatorRegistryEE();
		}
		
		/// <summary>
		/// The supplied package node is passed straight to the EE module, which takes it as its
		/// root.
		/// </summary>
		public override PrincipalStylesheetModule newPrincipalModule(XSLPackage node)
		{
			return new PrincipalStylesheetModuleEE(node);
		}

	}
}
