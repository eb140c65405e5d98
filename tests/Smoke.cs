using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
namespace Tests
{
    public class Smoke
    {
        [Fact]
        public void Runs()
        {
            Assert.Equal("{}", WelroRa.URIResource.JsonData.Empty.ToJson());
        }
    }
}
