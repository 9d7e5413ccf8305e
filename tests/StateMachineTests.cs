/*
 * Checks StateMachine and StateFactory. States nest under parents, and each update lets the
 * current state's callback name the next state by its '#'-joined qualified name. Logged enter and
 * exit callbacks show which branch is entered or left. The second test covers refused names and
 * the errors raised for a missing or unknown current state.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class StateMachineTests
{
    [Fact]
    public void NestedStatesActivateOnFirstUseAndDeactivateTheBranchTheyLeave()
    {
        StateMachine machine = new StateMachine();
        List<string> log = new List<string>();
        string idleNext = null, aimNext = null;
        State idle = null;
        // alive's callback reads idle at call time, after it is assigned. Each state's middle
        // callback returns the next state's name; returning its own name stays.
        State alive = StateFactory.create(machine, "alive", s => log.Add("+alive"), s => idle.getQualifiedName(), s => log.Add("-alive"));
        idle = StateFactory.create(machine, alive, "idle", s => log.Add("+idle"), s => idleNext ?? s.getQualifiedName(), s => log.Add("-idle"));
        State aim = StateFactory.create(machine, idle, "aim", s => log.Add("+aim"), s => aimNext ?? s.getQualifiedName(), s => log.Add("-aim"));
        State walk = StateFactory.create(machine, alive, "walk", s => log.Add("+walk"), s => s.getQualifiedName(), s => log.Add("-walk"));

        machine.setCurrentState("alive");
        // The first two updates enter alive, then idle, then aim, one level per update.
        machine.update();
        idleNext = "alive#idle#aim";
        machine.update();
        Assert.True(idle.isActive());
        machine.update();
        Assert.Equal("alive#idle#aim", aim.getQualifiedName());
        Assert.True(aim.isActive());

        // Naming alive#idle exits only aim. idle still names aim, so the next update re-enters it,
        // which is the second +aim.
        aimNext = "alive#idle";
        machine.update();
        Assert.False(aim.isActive());
        Assert.True(idle.isActive());

        aimNext = "alive";
        // The first update re-enters aim. The second has aim name alive, which leaves the whole
        // idle branch, logged -idle before -aim.
        machine.update();
        machine.update();
        Assert.False(idle.isActive() || aim.isActive());

        idleNext = "alive#walk";
        // alive re-enters idle, idle moves to walk, and walk stays.
        machine.update();
        machine.update();
        machine.update();
        Assert.Equal(new[] { "+alive", "+idle", "+aim", "-aim", "+aim", "-idle", "-aim", "+idle", "-idle", "+walk" }, log);
        Assert.True(alive.isActive() && walk.isActive() && !idle.isActive());
    }

    [Fact]
    public void BadNamesAndUnknownStatesAreRefused()
    {
        StateMachine machine = new StateMachine();
        State root = StateFactory.create(machine, "root", s => s.getQualifiedName());

        // Refusals: null names throw, empty ones throw 'Name is empty', a duplicate top-level name
        // throws ArgumentException, and a child named like its parent is 'already taken'.
        Assert.ThrowsAny<Exception>(() => StateFactory.create(machine, null, s => ""));
        Assert.Equal("Name is empty", Assert.Throws<Exception>(() => StateFactory.create(machine, "", s => "")).Message);
        Assert.Throws<ArgumentException>(() => StateFactory.create(machine, "root", s => ""));
        Assert.Contains("already taken", Assert.Throws<Exception>(() => StateFactory.create(machine, root, "root", s => "")).Message);

        // Update needs a current state. Null or empty names are refused at once, but an unknown
        // name is accepted and fails only on update.
        Assert.Equal("currentState is null", Assert.Throws<Exception>(() => machine.update()).Message);
        Assert.Throws<Exception>(() => machine.setCurrentState(null));
        Assert.Throws<Exception>(() => machine.setCurrentState(""));
        machine.setCurrentState("nowhere");
        Assert.Equal("state: nowhere is not available.", Assert.Throws<Exception>(() => machine.update()).Message);
    }
}
