/*
 * Keeps undo and redo histories as two stacks of actions. Registering a new action pushes it on
 * the undo stack and clears the redo stack. Undo and Redo run the top action's handler and then
 * move that action to the other stack. While a handler runs, a flag makes Register do nothing, so
 * an action replayed by Undo or Redo does not record itself again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Common
{
    public class ActionManager : IActionManager
    {
        private readonly Stack<IAction> m_undoStack = new Stack<IAction>();
        private readonly Stack<IAction> m_redoStack = new Stack<IAction>();

        /// <summary>
        /// True only while ShiftBetweenStacks is running an action's handler.
        /// </summary>
        private bool m_executingUndoOrRedo;


        public void Reset()
        {
            m_undoStack.Clear();
            m_redoStack.Clear();
        }


        public void Register(IAction action)
        {
            if (m_executingUndoOrRedo)
            {
                return;
            }

            m_undoStack.Push(action);
            m_redoStack.Clear();
        }


        public bool CanUndo => m_undoStack.Any();
        public bool CanRedo => m_redoStack.Any();


        public void Undo()
        {
            ShiftBetweenStacks(m_undoStack, m_redoStack, a => a.Undo());
        }


        public void Redo()
        {
            ShiftBetweenStacks(m_redoStack, m_undoStack, a => a.Redo());
        }


        private void ShiftBetweenStacks(Stack<IAction> sourceStack, Stack<IAction> destinationStack, Action<IAction> actionHandler)
        {
            m_executingUndoOrRedo = true;

            try
            {
                // The action is popped only after its handler returns, so if Undo or Redo throws,
                // it stays on its source stack. Peek throws InvalidOperationException on an empty
                // stack, so callers check CanUndo or CanRedo first.
                var action = sourceStack.Peek();
                actionHandler(action);
                sourceStack.Pop();
                destinationStack.Push(action);
            }
            finally
            {
                m_executingUndoOrRedo = false;
            }
        }
    }
}
