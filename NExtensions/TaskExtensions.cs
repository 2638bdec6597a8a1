/*
 * Lets a task run unobserved. It disposes the task once it completes and swallows any exception
 * from Dispose.
 */
using System.Threading.Tasks;

namespace NExtensions
{
	public static class TaskExtensions
	{
		public static void DoNotWait(this Task task)
		{
			if (task == null) return;
			task.GetAwaiter().OnCompleted(() =>
			{
				try
				{
					task.Dispose();
				}
				catch {}
			});
        }
	}
}
