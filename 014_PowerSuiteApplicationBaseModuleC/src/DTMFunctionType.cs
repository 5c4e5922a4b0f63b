namespace PowerSuite.ApplicationBase.Module.Commands
{
    /// <summary>
    /// Kind of an entry of the FDT function definition
    /// </summary>
    internal enum DTMFunctionType
    {
        Functions,
        Function,
        StandardFunctions,
        StandardFunction,
        Document
    }
}
