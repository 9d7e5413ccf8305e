/*
 * Holds states keyed by qualified name along with the name of the current state. Each update runs
 * the chain from the root down to the current state, then switches to the name that run returns.
 * setCurrentState must be called before the first update. The static helpers build chains, compare
 * qualified names split on '#', and deactivate states.
 */
using System;
using System.Collections.Generic;

public class StateMachine
{
    /// <summary>
    /// Keys are taken from getQualifiedName at registration time, so reparenting a state later
    /// leaves it under its old key.
    /// </summary>
    private Dictionary<string, State> states = new Dictionary<string, State>();
    private string currentState = null;

    public StateMachine()
    {
    }

    public void addState(State state)
    {
        // Dictionary.Add throws on a duplicate key, so two states with the same qualified name
        // cannot both be registered.
        this.states.Add(state.getQualifiedName(), state);
    }

    public void removeState(string qualifiedName)
    {
        states.Remove(qualifiedName);
    }

    public State getState(string qualifiedName)
    {
        // A missing key and a null key both end up in the catch and are rethrown as plain
        // exceptions with a message.
        try
        {
            return states[qualifiedName];
        }
        catch
        {
            if (qualifiedName == null)
            {
                throw new Exception("State is null!");
            }
            throw new Exception("state: " + qualifiedName + " is not available.");
        }
    }

    public void setCurrentState(string qualifiedState)
    {
        if (qualifiedState == null)
        {
            throw new Exception("Qualified state is null.");
        }

        if (qualifiedState.Length == 0)
        {
            throw new Exception("Qualified state is empty.");
        }

        // Only null and empty are refused here. An unknown name fails later, in getState, on the
        // next update.
        currentState = qualifiedState;
    }

    public void update()
    {
        if (currentState == null)
        {
            throw new Exception("currentState is null");
        }

        State executionState = getState(currentState);

        if (executionState == null)
        {
            throw new Exception("executionState is null");
        }

        string qualifiedNextState = executeState(executionState);

        if (qualifiedNextState == null)
        {
            throw new Exception("next state is null");
        }

        setCurrentState(qualifiedNextState);
    }

    /// <summary>
    /// Runs the chain from root to leaf. Each state is activated on first use and then updated. The
    /// walk goes on while a state returns itself or any direct child of itself. On a switch to its
    /// direct parent or to any other name, that state, everything below it and every ancestor that
    /// the next state is not under are deactivated and the walk stops. Example: at "A#B#C", if A
    /// returns "A" and B returns "A", then B and C are deactivated and "A" is returned; if C
    /// returns "A", B and C are deactivated too.
    /// </summary>
    public static string executeState(State state)
    {
        string qualifiedNextState = null;

        State[] stateChain = createStateChain(state);

        for (int i = 0; i < stateChain.Length; i++)
        {
            State current = stateChain[i];
            string executedStateQualifiedName = current.getQualifiedName();

            if (!current.isActive())
            {
                current.activate();
            }

            qualifiedNextState = current.update();

            if (isSwitchingToDirectParent(current.getQualifiedName(), qualifiedNextState) ||
                (!isSwitchingToDirectChild(current.getQualifiedName(), qualifiedNextState) &&
                !current.getQualifiedName().Equals(qualifiedNextState)))
            {
                // from stops at the first state, counting upward, whose parent contains the
                // target. That state and everything below it are deactivated.
                int from = i;
                while (from > 0 &&
                    !(qualifiedNextState + "#").StartsWith(stateChain[from - 1].getQualifiedName() + "#"))
                {
                    from--;
                }

                deactivateStates(from, stateChain.Length, stateChain);
                break;
            }
        }

        if (qualifiedNextState == null)
        {
            throw new Exception("qualifiedNextState is null");
        }

        return qualifiedNextState;
    }

    public static State[] createStateChain(State state)
    {
        // The array is sized by the parts of the qualified name, which equals the depth only while
        // no state name contains '#'. Example: "A#B#C" gives [A, A#B, A#B#C], root first.
        State[] states = new State[state.getQualifiedName().Split('#').Length];

        State currentState = state;
        int idx = states.Length - 1;

        states[idx] = currentState;

        while (currentState.hasParent())
        {
            currentState = currentState.getParent();
            idx--;
            states[idx] = currentState;
        }

        return states;
    }

    public static bool isChildOf(State parent, State child)
    {
        return isChildOf(parent.getQualifiedName(), child.getQualifiedName());
    }

    /// <summary>
    /// A plain substring test. It is true for the name itself and for any name that contains it,
    /// for example "A" and "A#B".
    /// </summary>
    public static bool isChildOf(string parent, string child)
    {
        return child.Contains(parent);
    }

    /// <summary>
    /// Example: "A#B" to "A#B#C" is true; "A" to "A#B#C" and "A#B" to "A#X#C" are false.
    /// </summary>
    public static bool isSwitchingToDirectChild(string currentState, string newState)
    {
        string[] parentHierarchy = currentState.Split('#');
        string[] childHierarchy = newState.Split('#');

        if (parentHierarchy.Length != childHierarchy.Length - 1)
        {
            return false;
        }

        for (int i = 0; i < parentHierarchy.Length; i++)
        {
            if (!parentHierarchy[i].Equals(childHierarchy[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Example: "A#B#C" to "A#B" is true; to "A" or to "A#X" it is false.
    /// </summary>
    public static bool isSwitchingToDirectParent(string currentState, string newState)
    {
        string[] parentHierarchy = currentState.Split('#');
        string[] childHierarchy = newState.Split('#');

        if (parentHierarchy.Length - 1 != childHierarchy.Length)
        {
            return false;
        }

        for (int i = 0; i < childHierarchy.Length; i++)
        {
            if (!childHierarchy[i].Equals(parentHierarchy[i]))
            {
                return false;
            }
        }

        return true;
    }

    public static void deactivateStates(State[] states)
    {
        deactivateStates(0, states.Length, states);
    }

    /// <summary>
    /// Deactivates indexes from from up to, but not including, to. The root side goes first, so
    /// parents tear down before their children.
    /// </summary>
    public static void deactivateStates(int from, int to, State[] states)
    {
        for (int i = from; i < to; i++)
        {
            states[i].deactivate();
        }
    }
}
