// Stand-in for the AutoMate.Interpreter task runtime: the version 11 task interpreter, which the
// editor names through a using alias only; the runs themselves go through
// AutoMate.Interpreter.API.AutoMateInterpreterThreaded.

namespace AutoMate.Interpreter.TaskInterpreters.v11
{
    /// <summary>
    /// The version 11 task interpreter.
    /// </summary>
    public class TaskInterpreter
    {
    }
}
