namespace Saxon.Eej.ee.stream
{
    /// <summary>
    /// The streaming sweep of an expression: how far it moves through the streamed input. The order
    /// of the members is MOTIONLESS &lt; CONSUMING &lt; FREE_RANGING (see Streamability.wider).
    /// </summary>
    public enum Sweep
    {
        MOTIONLESS,
        CONSUMING,
        FREE_RANGING
    }
}
