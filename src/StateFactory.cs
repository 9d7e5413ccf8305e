/*
 * Static helpers that build a State, optionally link it under a parent, and register it with a
 * StateMachine in one call. The parent has to be set before addState, because the machine keys
 * each state by its qualified name, which includes the parent chain. Registering first would store
 * the state under its bare name.
 */
using System;

public class StateFactory
{
   /// <summary>
   /// The constructor is private, so only the static create overloads are used.
   /// </summary>
   private StateFactory() {
   }

   public static State create(StateMachine stateMachine, string name, Action<State> setupFunction, Func<State, string> updateFunction, Action<State> destroyFunction)
   {
       // A duplicate qualified name makes addState throw after the state has been built.
       State state = new State(name, setupFunction, updateFunction, destroyFunction);
       stateMachine.addState(state);
       return state;
   }

   public static State create(StateMachine stateMachine, State parent, string name, Action<State> setupFunction, Func<State, string> updateFunction, Action<State> destroyFunction)
   {
       State state = new State(name, setupFunction, updateFunction, destroyFunction);
       // setParent links only upward. The parent's children list, which getChild searches, is
       // filled only by addSubstate.
       state.setParent(parent);
       stateMachine.addState(state);
       return state;
   }

   public static State create(StateMachine stateMachine, string name, Action<State> setupFunction, Func<State, string> updateFunction)
   {
       State state = new State(name, setupFunction, updateFunction, null);
       stateMachine.addState(state);
       return state;
   }

   public static State create(StateMachine stateMachine, State parent, string name, Action<State> setupFunction, Func<State, string> updateFunction)
   {
       State state = new State(name, setupFunction, updateFunction, null);
       state.setParent(parent);
       stateMachine.addState(state);
       return state;
   }

   public static State create(StateMachine stateMachine, string name, Func<State, string> updateFunction)
   {
       State state = new State(name, updateFunction);
       stateMachine.addState(state);
       return state;
   }

   public static State create(StateMachine stateMachine, State parent, string name, Func<State, string> updateFunction)
   {
       State state = new State(name, updateFunction);
       state.setParent(parent);
       stateMachine.addState(state);
       return state;
   }
}
