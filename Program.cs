/// <summary>The process entry: hands the command line to the schema validator.</summary>
public static class Program
{
    public static void Main(string[] args) => Saxon.Eej.Validate.main(args);
}
