using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The tests share the local SQLite library, loopback ports and the X display: they run one at a time,
// in the order of their part numbers. Under Mono the first SOAP or web-configuration call of a process
// swaps in System.Web's configuration and empties appSettings, so the classes that read their URL
// settings in this domain (P003) come before the parts whose code makes such calls.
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
