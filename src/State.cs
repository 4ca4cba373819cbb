/*
 * Base class for states: subclasses override Begin, End and Update. By default they do nothing,
 * report an empty fallback state name and zero progress. A state reports its FSM's pause flag, or
 * false when it has no FSM.
 */
using System;
using UnityEngine;

public class State
{
    public FSM FSM = null;
    public bool IsPaused
    {
        get
        {
            return (this.FSM == null) ? false : this.FSM.IsPaused;
        }
    }
    public string Name { get; private set; }

    public State()
    {
        this.Name = this.GetType().ToString();
    }
    /// <summary>
    /// A null or empty name falls back to the runtime type's full name, as the parameterless
    /// constructor does.
    /// </summary>
    public State(string name)
    {
        this.Name = (String.IsNullOrEmpty(name)) ? this.GetType().ToString() : name;
    }

    /// <summary>
    /// Clears the FSM reference, after which IsPaused is false.
    /// </summary>
    public virtual void Destroy()
    {
        this.FSM = null;
    }

    /// <summary>
    /// Static wrappers expose Unity's Instantiate and Destroy to subclasses. The Destroy(obj)
    /// overload is distinct from the virtual Destroy() above.
    /// </summary>
    protected static UnityEngine.Object Instantiate(UnityEngine.Object original) { return UnityEngine.Object.Instantiate(original); }

    protected static void Destroy(UnityEngine.Object obj) { UnityEngine.Object.Destroy(obj); }

    public virtual void Begin(object arg = null) { }

    public virtual void End() { }

    public virtual void Update() { }

    public override string ToString()
    {
        return "[State name:" + this.Name + "]";
    }

    public virtual string FallbackState()
    {
        return  string.Empty;
    }

    public virtual float StateProgress()
    {
        return 0f;
    }
}
