namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// The term of a particle in a content model: an element declaration, a wildcard or a model
    /// group. The edges of the content-model automata are labelled with terms.
    /// </summary>
    public interface Term
    {
    }
}
