using System;
using DALib;

/// <summary>
/// Runs the DALib tasks named on the command line in that order, and stops at the first TaskStop.
/// </summary>
class Program
{
    static int Main(string[] args)
    {
        foreach (string name in args)
        {
            DALibBaseTask task = (DALibBaseTask)Activator.CreateInstance(typeof(DALibBaseTask).Assembly.GetType("DALib." + name, true));
            TaskResult result = task.Run();
            Console.WriteLine("{0}: {1}: {2}", task.TaskName, result.Disposition, result.Message);
            if (result.Disposition == TaskDisposition.TaskStop)
            {
                return 1;
            }
        }
        return 0;
    }
}
