// Plain stand-in for the core engine's Actor class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.style;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for the compiled body of a component (function, template, variable, mode,
    /// attribute set ...): it keeps the body, the stack frame map, the package, the declaring
    /// component and the source location.</summary>
    public abstract class Actor : Location
    {
        protected Expression body;
        private string systemId;
        private int lineNumber = -1;
        private int columnNumber = -1;
        private SlotManager slotManager;
        private PackageData packageData;
        private Component declaringComponent;
        private RetainedStaticContext retainedStaticContext;

        public abstract SymbolicName getSymbolicName();

        public virtual StructuredQName getObjectName()
        {
            SymbolicName name = getSymbolicName();
            return name == null ? null : name.getComponentName();
        }

        public virtual bool isExportable()
        {
            return true;
        }

        public virtual Expression getBody()
        {
            return body;
        }

        public virtual void setBody(Expression body)
        {
            this.body = body;
        }

        public SlotManager getStackFrameMap()
        {
            return slotManager;
        }

        public void setStackFrameMap(SlotManager map)
        {
            slotManager = map;
        }

        public PackageData getPackageData()
        {
            return packageData;
        }

        public void setPackageData(PackageData packageData)
        {
            this.packageData = packageData;
        }

        public Component getDeclaringComponent()
        {
            return declaringComponent;
        }

        public void setDeclaringComponent(Component comp)
        {
            declaringComponent = comp;
        }

        public Component makeDeclaringComponent(Visibility visibility, StylesheetPackage declaringPackage)
        {
            if (declaringComponent == null)
            {
                declaringComponent = Component.makeComponent(this, visibility, VisibilityProvenance.DEFAULTED, declaringPackage, declaringPackage);
            }
            return declaringComponent;
        }

        public RetainedStaticContext getRetainedStaticContext()
        {
            return retainedStaticContext ?? (body == null ? null : body.getRetainedStaticContext());
        }

        public string getSystemId()
        {
            return systemId;
        }

        public void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }

        public int getLineNumber()
        {
            return lineNumber;
        }

        public void setLineNumber(int lineNumber)
        {
            this.lineNumber = lineNumber;
        }

        public string getPublicId()
        {
            return null;
        }

        public Location saveLocation()
        {
            return new Loc(systemId, lineNumber, columnNumber);
        }

        public int getColumnNumber()
        {
            return columnNumber;
        }

        public void setColumnNumber(int columnNumber)
        {
            this.columnNumber = columnNumber;
        }

        /// <summary>Allocates the slots for the component bindings used in an expression tree: needs the full engine.</summary>
        public static void allocateBindingSlotsRecursive(PackageData pack, Actor outer, Expression exp, List<ComponentBinding> externalBindings)
        {
            // Always throws in this stub. In the engine this walks the expression tree and gives
            // each component reference a binding slot, adding new bindings to the list.
            throw new NotSupportedException("Actor.allocateBindingSlotsRecursive: needs the full engine, which this stand-in does not contain");
        }
    }
}
