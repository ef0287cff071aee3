/*
 * Checks that UndoRedoManager.Submit applies a property change straight away, and that Undo and
 * Redo switch the named property between its old and new values.
 */
using AutoMate.TaskBuilder.Constructs;
using Xunit;

namespace AutoMate.TaskBuilder.Tests
{
    public class UndoRedoTests
    {
        public class Target
        {
            public string Name { get; set; }
        }

        [Fact]
        public void PropertyChangeIsUndoneAndRedone()
        {
            Target target = new Target { Name = "old" };
            UndoRedoManager manager = new UndoRedoManager();

            manager.Submit(new UndoRedoProperty { UndoRedoObject = target, PropertyName = "Name", NewValue = "new" });
            Assert.Equal("new", target.Name);
            Assert.True(manager.CanUndo);

            manager.Undo();
            Assert.Equal("old", target.Name);
            Assert.True(manager.CanRedo);

            manager.Redo();
            Assert.Equal("new", target.Name);
            // Once the only change is redone, nothing is left to redo.
            Assert.False(manager.CanRedo);
        }
    }
}
