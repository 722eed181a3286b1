using Xunit;

public class PartsModelTests
{
    [Fact]
    public void InstanceNumbersAreTheLowestFreeOnesAndComeBackWhenReturned()
    {
        var numbers = new NumberSequence();
        Assert.Equal(new[] { 1, 2, 3 }, new[] { numbers.Take(), numbers.Take(), numbers.Take() });

        numbers.Return(2);
        numbers.Return(1);
        Assert.Equal(1, numbers.Take());
        Assert.Equal(2, numbers.Take());
        Assert.Equal(4, numbers.Take());
    }
}
