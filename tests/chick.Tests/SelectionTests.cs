using Rhino.DocObjects;
using Xunit;
using static chick.Tests.Scenario;

namespace chick.Tests
{
  public class SelectionTests
  {
    [Fact]
    public void LockLocksTheSelectionAndUnlocksAllWhenNothingIsSelected()
    {
      var s = new Scenario().Add("a", Quad(0, 0, 1, 1)).Add("b", Quad(2, 0, 3, 1)).Add("c", Quad(4, 0, 5, 1));
      s.Run("SelName a b", "tnLock");
      Assert.Equal(ObjectMode.Locked, s["a"].Attributes.Mode);
      Assert.Equal(ObjectMode.Locked, s["b"].Attributes.Mode);
      Assert.Equal(ObjectMode.Normal, s["c"].Attributes.Mode);
      s.Run("SelName a", "tnLock", "tnLock");
      Assert.Contains("Unlocking 1 object(s)", s.Output);
      Assert.Equal(ObjectMode.Normal, s["a"].Attributes.Mode);
    }
  }
}
