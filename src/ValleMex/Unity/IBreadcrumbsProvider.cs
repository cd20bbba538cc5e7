namespace ValleMex.Unity
{
    using System.Collections.Generic;

    /// <summary>
    /// Supplies the last things the player did, saved with a crash report.
    /// </summary>
    public interface IBreadcrumbsProvider
    {
        List<string> GetBreadcrumbs();
    }
}
