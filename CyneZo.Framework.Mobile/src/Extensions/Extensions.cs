/*
 * Fluent helpers for placing a view in a Grid and for limiting how long a caller waits on a task.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyneZo.Framework.Mobile.Extensions
{
    public static class GridExtensions
    {
        public static Grid AddControl(this Grid grid, View view, int row = 0, int col = 0, int rowSpan = 1, int colSpan = 1)
        {
            // Spans become end edges: row 1, col 2, colSpan 2 occupies columns 2 and 3 in row 1.
            grid.Children.Add(view, col, col + colSpan, row, row + rowSpan);
            return grid;
        }
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// The task's result, or valueOnTimeout when it takes longer than ms milliseconds.
        /// </summary>
        public static async Task<T> WithTimeout<T>(this Task<T> task, int ms, T valueOnTimeout)
        {
            // The task is not cancelled on timeout and keeps running.
            return await Task.WhenAny(task, Task.Delay(ms)) == task ? await task : valueOnTimeout;
        }
    }
}
