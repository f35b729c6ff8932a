using System.Reflection;
using UnityEngine;
using Xunit;

// The scripts keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    static int field(object component, string name)
    {
        return (int)component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(component);
    }

    [Fact]
    public void tester_simulates_ten_rounds()
    {
        Engine.clear();
        object simulation = new GameObject("tester").AddComponent(typeof(tester));
        Engine.frame(0.02f);

        int won = field(simulation, "ganhou");
        int lost = field(simulation, "perdeu");
        int total = field(simulation, "valor_total_global");
        Assert.Equal(10, won + lost);
        Assert.InRange(total, 2 * won - lost, 32 * won - lost);
    }
}
