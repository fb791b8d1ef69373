// Plain stand-in for the core engine's UnrecognizedParameterTunnelling enum: src/ only names it in `using UPTR`
// aliases (expr.Container.UnrecognizedParameterTunnelling) that it never uses. Container is a namespace here, not a
// type, so that it does not clash with the s9api.push Container type in files that import both namespaces.
namespace Saxon.Hej.expr.Container
{
    /// <summary>Stand-in for the choice of how unrecognized tunnel parameters are handled.</summary>
    public enum UnrecognizedParameterTunnelling
    {
    }
}
