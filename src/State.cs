/*
 * A named node in a state tree that StateMachine drives. It holds optional setup and teardown
 * callbacks and a required update callback that returns the qualified name of the next state.
 * activate and deactivate run those callbacks and flip the active flag. The parent link builds
 * qualified names such as "A#B#C", which StateMachine uses as dictionary keys and to rebuild the
 * chain of ancestors.
 */
using System;
using System.Collections.Generic;

public class State
{
    protected string name;
    protected State parent;
    protected Action<State> setupFunction;
    protected Func<State, string> updateFunction;
    protected Action<State> destroyFunction;
    protected List<State> children = new List<State>();

    protected bool active = false;

    /// <summary>
    /// The short form has no setup or teardown, so activate and deactivate only flip the flag.
    /// </summary>
    public State(string name, Func<State, string> updateFunction) : this(name, null, updateFunction, null)
    {
    }

    public State(string name, Action<State> setupFunction, Func<State, string> updateFunction, Action<State> destroyFunction)
    {
        this.name = name;
        this.setupFunction = setupFunction;
        this.updateFunction = updateFunction;
        this.destroyFunction = destroyFunction;

        // Checked after the fields are assigned. A null name fails on Length with a
        // NullReferenceException.
        if (name.Length <= 0)
        {
            throw new Exception("Name is empty");
        }
    }

    public void addSubstate(State state)
    {
        state.setParent(this);
        children.Add(state);
    }

    public void removeSubstate(State state)
    {
        if (children.Remove(state))
        {
            state.parent = null;
        }
    }

    public bool hasParent()
    {
        return parent != null;
    }

    public void setParent(State parent)
    {
        if (parent == null)
        {
            throw new Exception("parent for state: " + getName() + " is null.");
        }

        this.parent = parent;

        // Runs after the assignment because isNameAlreadyTaken reads the new parent.
        if (isNameAlreadyTaken(name))
        {
            throw new Exception("Name: " + name + " is already taken");
        }
    }

    public State getParent()
    {
        return parent;
    }

    /// <summary>
    /// Linear search by plain name. It throws instead of returning null when nothing matches.
    /// </summary>
    public State getChild(string name)
    {
        for (int i = 0; i < children.Count; i++)
        {
            State child = children[i];
            if (child.name == name)
            {
                return child;
            }
        }

        throw new Exception("Child not found with name: " + name + ".");
    }

    public void activate()
    {
        if (setupFunction != null)
        {
            setupFunction(this);
        }

        active = true;
    }

    public string update()
    {
        return updateFunction(this);
    }

    public void deactivate()
    {
        if (destroyFunction != null)
        {
            destroyFunction(this);
        }

        active = false;
    }

    public string getName()
    {
        return name;
    }

    public string getQualifiedName()
    {
        string qualifiedName = "";

        if (hasParent())
        {
            qualifiedName = getParent().getQualifiedName() + "#" + getName();
        }
        else
        {
            qualifiedName = getName();
        }

        if (qualifiedName.Length == 0)
        {
            throw new Exception("Could not build qualified name for State: " + getName());
        }

        return qualifiedName;
    }

    /// <summary>
    /// This is a text search in the parent's qualified name. With parent "A#Run", any name
    /// contained in that string, such as "Run" or "A", counts as taken.
    /// </summary>
    public bool isNameAlreadyTaken(string name)
    {
        return hasParent() && getParent().getQualifiedName().Contains(name);
    }

    public bool isActive()
    {
        return active;
    }
}
