using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;
using Saxon.Eej.ee.stream.om;

namespace Saxon.Eej.ee.stream.watch
{

    /**
	 * An AbstractWatch is a partial implementation of the {@link Watch} interface, whose
	 * main purpose is to make it easier to write custom minor watch classes
	 *
	 * @since 9.7 (previously <code>Watch</code> was itself an abstract class)
	 */
    public abstract class AbstractWatch : Watch
    {

        /// <summary>
        /// Both fields stay null until their setters are called, so the getters can return null.
        /// </summary>
        private PipelineConfiguration pipe;
        private NamespaceResolver namespaceResolver;

        /**
         * Create an abstract watch
         */

        public AbstractWatch() { }

        public void setPipelineConfiguration(/*@NotNull*/ PipelineConfiguration pipe)
        {
            this.pipe = pipe;
        }

        /*@Nullable*/
        public PipelineConfiguration getPipelineConfiguration()
        {
            return pipe;
        }

        public void setNamespaceResolver(/*@NotNull*/ NamespaceResolver resolver)
        {
            namespaceResolver = resolver;
        }

        /*@Nullable*/
        public NamespaceResolver getNamespaceResolver()
        {
            return namespaceResolver;
        }

        /// <summary>
        /// Default hooks do nothing so that subclasses override only what they need.
        /// </summary>
        public virtual void open(Terminator terminator)
        {
        }


        /// <summary>
        /// Called for each matched leaf item; the base implementation ignores it.
        /// </summary>
        public virtual void processItem(/*@NotNull*/ Item item)
        {
            // no-op, except in match mode
        }

        public virtual void close()
        {
        }

    }



}
