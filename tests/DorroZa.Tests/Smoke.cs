using Xunit;
namespace DorroZa.Tests { public class Smoke { [Fact] public void Runs() { Assert.True(true); } } }
