// Stand-in for Microsoft.Win32.TaskScheduler, the Windows Task Scheduler: a task is a key under TaskCache\Tree
// in this machine's registry, with the start of its one trigger in the string value StartBoundary (ISO 8601).
using System;
using System.Collections.Generic;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskCreation
    {
        CreateOrUpdate
    }

    public enum TaskLogonType
    {
        None
    }

    public class Trigger
    {
        public DateTime StartBoundary { get; set; }
    }

    public class TaskDefinition
    {
        public List<Trigger> Triggers { get; } = new List<Trigger>();
    }

    public class Task
    {
        public TaskDefinition Definition { get; } = new TaskDefinition();
    }

    public class TaskService
    {
        internal const string TreePath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Schedule\TaskCache\Tree\";

        public Task FindTask(string name, bool searchAllFolders)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TreePath + name))
            {
                if (key == null)
                {
                    return null;
                }
                var task = new Task();
                task.Definition.Triggers.Add(new Trigger { StartBoundary = DateTime.Parse((string)key.GetValue("StartBoundary")) });
                return task;
            }
        }

        /// <summary>
        /// Ignores the path, unlike the library, which returns the folder found there.
        /// </summary>
        public TaskFolder GetFolder(string path)
        {
            return new TaskFolder();
        }
    }

    public class TaskFolder
    {
        public void DeleteTask(string name, bool exceptionOnNotExists)
        {
            Registry.LocalMachine.DeleteSubKeyTree(TaskService.TreePath + name, exceptionOnNotExists);
        }

        /// <summary>
        /// Stores only the first trigger's start and ignores the account and security arguments,
        /// which the library hands to the Task Scheduler.
        /// </summary>
        public void RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType, string userId, string password, TaskLogonType logonType, string sddl)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TaskService.TreePath + path))
            {
                key.SetValue("StartBoundary", definition.Triggers[0].StartBoundary.ToString("s"));
            }
        }
    }
}
