using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Core.Reporting.Tests
{
    /// <summary>The page tests share one started web root (first requests compile the pages).</summary>
    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<WebHost>
    {
    }
}
