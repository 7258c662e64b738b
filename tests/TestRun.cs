using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The tests share the local SQLite library, loopback ports and the X display: they run one at a time,
// in the order of their part numbers. Under Mono, appSettings has been seen to read empty after some
// later parts' tests ran, so the classes that read their URL settings in this domain (P003) come first.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Enterprise.Tests.ByPartNumber", "Enterprise.Tests")]

namespace Enterprise.Tests
{
    public class ByPartNumber : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName.Replace("Test collection for Enterprise.Tests.", ""), System.StringComparer.Ordinal);
        }
    }
}
