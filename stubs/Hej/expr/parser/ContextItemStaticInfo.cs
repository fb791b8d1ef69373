// Plain stand-in for the core engine's ContextItemStaticInfo class: only the members that src/ uses.
using Saxon.Hej.type;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for static information about the context item: its type and whether it may be absent.</summary>
    public class ContextItemStaticInfo
    {

        private readonly ItemType itemType;
        private readonly bool contextMaybeUndefined;
        private Expression contextSettingExpression;

        public ContextItemStaticInfo(ItemType itemType, bool maybeUndefined)
        {
            this.itemType = itemType;
            contextMaybeUndefined = maybeUndefined;
        }

        public ItemType getItemType()
        {
            return itemType;
        }

        /// <summary>The expression that sets the context item, if known.</summary>
        public Expression getContextSettingExpression()
        {
            return contextSettingExpression;
        }

        public void setContextSettingExpression(Expression setter)
        {
            contextSettingExpression = setter;
        }

        /// <summary>Streaming posture of the context item: kept only by the streaming subclass.</summary>
        public virtual void setContextPostureStriding()
        {
        }

        public virtual void setContextPostureGrounded()
        {
        }

        public virtual bool isStrictStreamabilityRules()
        {
            return false;
        }
    }
}
