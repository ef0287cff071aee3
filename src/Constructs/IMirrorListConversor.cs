/*
 * Maps items both ways between view type T and model type R, given an index.
 */
namespace AutoMate.TaskBuilder.Constructs
{
    public interface IMirrorListConversor<T, R>
    {
        T CreateViewItem(R modelItem, int index);
        R GetModelItem(T viewItem, int index);
    }
}
