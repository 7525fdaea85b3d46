using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MenuTests
{
    [Fact]
    public void Placeholder() { GameHost.Start(); Assert.Equal("MainMenu", GameHost.Scene); }
}
