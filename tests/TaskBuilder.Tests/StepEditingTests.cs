/*
 * Drives step edits through a MirrorList over an observable list of strings and checks that undo
 * and redo restore each layout. Function builds the steps from a comma-separated string and
 * mirrors them as StepView items. It routes each change the mirror submits to a handler that
 * applies the change and, on success, records it with Function's own UndoRedoManager. Each test
 * edits through the mirror, then checks the model and the mirror together with AssertShows.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using AutoMate.Constructs.Collections;
using AutoMate.TaskBuilder.Constructs;
using Xunit;

namespace AutoMate.TaskBuilder.Tests
{
    /// <summary>
    /// Step edits at the model level, wired as FunctionViewModel wires them: the steps model, its
    /// mirror of view items, and a submit handler that applies each change and records it for undo.
    /// </summary>
    public class StepEditingTests
    {
        public class StepView
        {
            public string Model;
        }

        /// <summary>
        /// Acts as its own conversor: a view item wraps the model string and hands it back
        /// unchanged, and the index is ignored both ways.
        /// </summary>
        private class Function : IMirrorListConversor<StepView, string>
        {
            public readonly RangedModifyObservableCollection<string> Steps;
            public readonly MirrorList<StepView, string> Mirror;
            public readonly UndoRedoManager UndoRedo = new UndoRedoManager();

            public Function(string steps)
            {
                Steps = new RangedModifyObservableCollection<string>(steps.Split(','));
                // Assigning the handler here routes the mirror's InsertMany, RemoveMany and
                // MoveMany changes into StepsCollectionChanged.
                Mirror = new MirrorList<StepView, string>(Steps, this) { SubmitUndoItemsCollectionChanged = StepsCollectionChanged };
            }

            public StepView CreateViewItem(string modelItem, int index) => new StepView { Model = modelItem };

            public string GetModelItem(StepView viewItem, int index) => viewItem.Model;

            private void StepsCollectionChanged(NotifyCollectionChangedEventArgs e)
            {
                // Only a change whose DoModification returns true is added, so a false result
                // leaves the undo history as it was.
                var change = new UndoRedoCollection { UndoRedoObject = this, ChangeInfo = e, ModelList = Steps };
                if (change.DoModification())
                {
                    UndoRedo.AddUndoItem(change);
                }
            }

            /// <summary>Entries as FunctionViewModel builds them: each step at its StepIndex.</summary>
            public List<RangedListTransactionItem> Entries(params string[] steps) =>
                steps.Select(s => new RangedListTransactionItem(Steps.IndexOf(s), s)).ToList();

            public void AssertShows(string expected)
            {
                Assert.Equal(expected, string.Join(",", Steps));
                // Comparing the mirror as well as the model catches an edit that reaches one list
                // but not the other.
                Assert.Equal(expected, string.Join(",", Mirror.Select(v => v.Model)));
            }
        }

        [Fact]
        public void AddedStepsShowInTheMirrorAndUndoRedoTakeThemOutAndBack()
        {
            var function = new Function("a,b,c");
            var resets = new List<bool>();
            // ResetSteps reports an undo as true and a redo as false, and the last assertion
            // checks that order.
            function.UndoRedo.ResetSteps += (info, isUndo) => resets.Add(isUndo);

            // AddSteps: each entry's index is its place after the earlier entries are inserted.
            function.Mirror.InsertMany(new List<RangedListTransactionItem> { new RangedListTransactionItem(1, "x"), new RangedListTransactionItem(2, "y") });
            // Trace: x at 1 gives a,x,b,c, then y at 2 lands just after x, giving a,x,y,b,c.
            function.AssertShows("a,x,y,b,c");

            function.UndoRedo.Undo();
            function.AssertShows("a,b,c");
            function.UndoRedo.Redo();
            function.AssertShows("a,x,y,b,c");
            Assert.Equal(new[] { true, false }, resets);
        }

        [Fact]
        public void DeletingAdjacentStepsRemovesThoseStepsAndUndoPutsThemBack()
        {
            var function = new Function("a,b,c,d,e");

            // RemoveSteps hands the selected steps in step order.
            function.Mirror.RemoveMany(function.Entries("b", "c"));
            // Trace: b at 1 and c at 2 both go, leaving a,d,e.
            function.AssertShows("a,d,e");

            function.UndoRedo.Undo();
            function.AssertShows("a,b,c,d,e");
            function.UndoRedo.Redo();
            function.AssertShows("a,d,e");
        }

        [Fact]
        public void MoveUpPutsTheBlockOneAboveAndUndoRestoresTheOrder()
        {
            var function = new Function("a,b,c,d,e");

            // MoveStepsUp: the target is the first step's index less one.
            function.Mirror.MoveMany(function.Entries("c", "d"), 1, true);
            // Trace: c and d sit at 2 and 3, so the target is 2 - 1 = 1 and the block lands ahead
            // of b.
            function.AssertShows("a,c,d,b,e");

            function.UndoRedo.Undo();
            function.AssertShows("a,b,c,d,e");
            function.UndoRedo.Redo();
            function.AssertShows("a,c,d,b,e");
        }

        [Fact]
        public void MoveDownPutsTheBlockOneBelowAndUndoRestoresTheOrder()
        {
            var function = new Function("a,b,c,d,e");

            // MoveStepsDown: the target is two past the last step's index.
            function.Mirror.MoveMany(function.Entries("b", "c"), 4, true);
            // Trace: b and c sit at 1 and 2, so the target is 2 + 2 = 4, and the block lands after
            // d.
            function.AssertShows("a,d,b,c,e");

            function.UndoRedo.Undo();
            function.AssertShows("a,b,c,d,e");
            function.UndoRedo.Redo();
            function.AssertShows("a,d,b,c,e");
        }

        [Fact]
        public void UndoStepsBackThroughEditsInTurnAndANewEditDropsTheRedo()
        {
            var function = new Function("a,b,c");
            function.Mirror.RemoveMany(function.Entries("a"));
            function.Mirror.InsertMany(new List<RangedListTransactionItem> { new RangedListTransactionItem(2, "x") });
            // Removing a gives b,c, then x at 2 goes on the end, and the two edits are recorded as
            // separate undo items.
            function.AssertShows("b,c,x");

            function.UndoRedo.Undo();
            function.UndoRedo.Undo();
            function.AssertShows("a,b,c");
            // The first undo takes back the insert and the second the removal, which leaves
            // nothing to undo.
            Assert.False(function.UndoRedo.CanUndo);

            function.Mirror.RemoveMany(function.Entries("c"));
            // A new edit after undoing clears the redo side, so the undone edits cannot come back.
            Assert.False(function.UndoRedo.CanRedo);
            function.AssertShows("a,b");
        }
    }
}
