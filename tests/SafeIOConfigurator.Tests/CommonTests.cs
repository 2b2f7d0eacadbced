/*
 * Tests helpers of the shared common library: a bounded, duplicate-free notification list, the
 * order-insensitive CollectionEquals, the naming of internal signals, and undo and redo over list
 * changes and property changes. Each test builds its own objects and checks results only through
 * assertions. The undo test goes through the static UndoHistory, so its Undo and Redo calls act on
 * the steps recorded earlier in that same test, newest first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using RobotStudio.API.Core;
using SafeIOConfigurator.DataModels;
using VisualSafeMove2Common.Collections;
using VisualSafeMove2Common.Extensions;
using VisualSafeMove2Common.GUI.ViewModels;
using VisualSafeMove2Common.UndoRedo;
using Xunit;

namespace SafeIOConfigurator.Tests
{
    public class CommonTests
    {
        [Fact]
        public void NotificationListKeepsItsMaximumAndUniqueItemsAndTellsOfChanges()
        {
            // As the assertions show, this list holds at most three items and skips duplicates:
            // from a, b, a only a and b are added and reported, and the later Add of b changes
            // nothing.
            var list = new NotificationList<string>(3, true);
            var added = new List<string>();
            var removed = new List<string>();
            list.Added += (o, a) => added.AddRange(a.Items);
            list.Removed += (o, a) => removed.AddRange(a.Items);

            list.AddRange(new[] { "a", "b", "a" });
            list.Add("b");
            // Adding c and d to a and b would make four items, so the whole range is refused, and
            // neither item reaches the list or the Added event.
            Assert.Throws<InvalidOperationException>(() => list.AddRange(new[] { "c", "d" }));
            Assert.False(list.Remove("x"));
            Assert.True(list.Remove("a"));

            Assert.Equal(new[] { "b" }, list);
            Assert.Equal(new[] { "a", "b" }, added);
            Assert.Equal(new[] { "a" }, removed);
            // CollectionEquals ignores order but counts repeats: 1, 2, 2 equals 2, 1, 2, yet not
            // 1, 1, 2.
            Assert.True(new[] { 1, 2, 2 }.CollectionEquals(new[] { 2, 1, 2 }));
            Assert.False(new[] { 1, 2, 2 }.CollectionEquals(new[] { 1, 1, 2 }));
        }

        [Fact]
        public void InternalSignalNamesAreUniqueAndFitTheMaximumLength()
        {
            var signals = new Signals();
            signals.GetOrCreate("P_INT_0");
            var context = new SignalSerializationContext(signals);

            // P_INT_0 is already taken, so numbering starts at 1, and each name handed out counts
            // as taken for the next call.
            Assert.Equal("P_INT_1", context.CreateInternalSignal("P"));
            Assert.Equal("P_INT_2", context.CreateInternalSignal("P"));
            var longName = context.CreateInternalSignal(new string('x', 30));
            // A 30-character base is cut to 26 so that, with the six-character suffix _INT_0, the
            // name is 32 characters long.
            Assert.Equal(new string('x', 26) + "_INT_0", longName);
        }

        [Fact]
        public void UndoAndRedoRestoreListItemsAndUndoablePropertiesInSteps()
        {
            var owner = new Owner { Name = "a" };
            var list = new UndoableNotificationList<Owner>(owner, 10, true);
            Owner x = new Owner(), y = new Owner(), z = new Owner();

            UndoRedoHelper.PerformActionWithUndo("add", () =>
            {
                list.Add(x);
                // This scope is nested in the add action, so a single Undo takes out both x and y.
                using (new UndoRedoScope("inner", true))
                {
                    list.Add(y);
                }
            });
            // Under the guard, adding z records no step, so z stays through the undos below.
            using (new SuspendUndoRedoGuard(owner))
            {
                list.Add(z);
            }
            using (new UndoRedoScope("rename", true))
            {
                owner.AddUndoChange(new UndoableObjectBackup(owner));
                owner.Name = "b";
            }

            // The rename is the last step, so it is undone first; CommittedName being a shows that
            // EndEdit ran last while Name was a again.
            Assert.True(UndoHistory.Undo());
            Assert.Equal("a", owner.CommittedName);
            Assert.True(UndoHistory.Undo());
            Assert.Equal(new[] { z }, list);
            // Redo puts x and y back ahead of z, at the places they had.
            Assert.True(UndoHistory.Redo());
            Assert.Equal(new[] { x, y, z }, list);
            Assert.True(UndoHistory.Redo());
            Assert.Equal("b", owner.Name);

            // Removing through the list, outside any undo, still tells the item that it was taken
            // out.
            list.Remove(y);
            Assert.True(y.TakenOut);
        }

        private class Owner : UndoableViewModelBase, IEditableObject, IUndoableCollectionItem
        {
            public Owner() : base(null)
            {
            }

            [Undoable]
            public string Name { get; set; }

            // The name an edit last committed, and whether the list last told this item it was
            // taken out.
            public string CommittedName { get; private set; }

            public bool TakenOut { get; private set; }

            public INotifyCollectionChanged ContainingCollection { get; set; }

            public void OnUndoRedoRemovedFromCollection() => TakenOut = true;

            public void OnUndoRedoReInsertedIntoCollection() => TakenOut = false;

            public void BeginEdit()
            {
            }

            public void EndEdit() => CommittedName = Name;

            public void CancelEdit()
            {
            }
        }
    }
}
