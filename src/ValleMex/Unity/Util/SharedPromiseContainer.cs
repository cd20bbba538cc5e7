namespace ValleMex.Unity.Util
{
    /// <summary>
    /// Pending promises under the library's int request ids.
    /// </summary>
    public class SharedPromiseContainer : TypeIndexedSharedPromiseContainer<int>
    {
    }
}
