using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RobotStudio.API.Core;

namespace VisualSafeMove2Common.UndoRedo
{
    /// <summary>
    /// Keeps the values of an object's [Undoable] properties: undo puts them back, and redo puts
    /// back the values they had before the undo.
    /// </summary>
    public class UndoableObjectBackup : IUndoChange
    {
        private readonly IUndoableObject obj;
        private readonly PropertyInfo[] properties;
        private readonly object[] backupValues;
        private object[] redoValues;

        public UndoableObjectBackup(IUndoableObject obj)
        {
            this.obj = obj;
            properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && Attribute.IsDefined(p, typeof(UndoableAttribute), true))
                .ToArray();
            backupValues = ReadValues();
        }

        public void Undo()
        {
            redoValues = ReadValues();
            WriteValues(backupValues, false);
        }

        public void Redo()
        {
            WriteValues(redoValues, true);
        }

        public void OnCloseDeltaState()
        {
        }

        public void OnReopenDeltaState()
        {
        }

        private object[] ReadValues()
        {
            return properties.Select(p => p.GetValue(obj)).ToArray();
        }

        private void WriteValues(object[] values, bool redo)
        {
            // An editable object takes the values as one edit, so its EndEdit commits them
            // together, in its own order.
            var editable = obj as IEditableObject;
            obj.OnUndoRedoBegin(redo);
            try
            {
                editable?.BeginEdit();
                for (int i = 0; i < properties.Length; i++)
                {
                    properties[i].SetValue(obj, values[i]);
                }
                editable?.EndEdit();
            }
            finally
            {
                obj.OnUndoRedoEnd(redo);
            }
        }
    }
}
