/*
 * Declares a void delegate type taking collection-changed event arguments.
 */
namespace AutoMate.TaskBuilder.Constructs
{
    public delegate void SubmitUndoItemCollectionChangedDelegate(System.Collections.Specialized.NotifyCollectionChangedEventArgs e);

}
