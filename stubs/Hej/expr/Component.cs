// Plain stand-in for the core engine's Component class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.style;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a component of a package: an actor (function, template, variable,
    /// mode ...) with its visibility, the package that declares it and the component it overrides.</summary>
    public class Component
    {
        /// <summary>Stand-in for a component whose actor is a mode.</summary>
        public class M : Component
        {
            public new Mode getActor()
            {
                return (Mode)base.getActor();
            }
        }

        private Actor actor;
        private Visibility visibility;
        private VisibilityProvenance provenance;
        private StylesheetPackage containingPackage;
        private StylesheetPackage declaringPackage;
        private Component baseComponent;
        private List<ComponentBinding> bindings = new List<ComponentBinding>();

        public static Component makeComponent(Actor actor, Visibility visibility, VisibilityProvenance provenance,
            StylesheetPackage containingPackage, StylesheetPackage declaringPackage)
        {
            Component c = actor is Mode ? new M() : new Component();
            c.actor = actor;
            c.visibility = visibility;
            c.provenance = provenance;
            c.containingPackage = containingPackage;
            c.declaringPackage = declaringPackage;
            return c;
        }

        public Actor getActor()
        {
            return actor;
        }

        public Visibility getVisibility()
        {
            return visibility;
        }

        public Component getBaseComponent()
        {
            return baseComponent;
        }

        public List<ComponentBinding> getComponentBindings()
        {
            return bindings;
        }

        public void export(ExpressionPresenter presenter, IDictionary<Component, int> componentIdMap,
            IDictionary<StylesheetPackage, int> packageIdMap)
        {
            throw new NotSupportedException("Component.export: needs the full engine, which this stand-in does not contain");
        }
    }
}
