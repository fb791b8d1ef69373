/*
 * Carries either the result of an operation or the exception it raised.
 */
namespace Saxon.Eej.ee.trans;

public class Outcome<T>
{
    private T result;
    private System.Exception exception;

    public Outcome(T result)
    {
        this.result = result;
    }

    public Outcome(System.Exception exception)
    {
        this.exception = exception;
    }

    /// <summary>
    /// True only for a non-null result, so an instance built from an exception reports failure.
    /// </summary>
    public bool isSuccess()
    {
        return result != null;
    }

    public T getResult()
    {
        return result;
    }

    public System.Exception getException()
    {
        return exception;
    }
}
