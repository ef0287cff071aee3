namespace AutoMate.TaskBuilder
{
}
