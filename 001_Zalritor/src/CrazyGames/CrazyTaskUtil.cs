/*
 * Turns callback-style calls into awaitable tasks: register runs at once with a completion
 * callback, and the task stays pending until that callback is invoked.
 */
using System.Threading.Tasks;

namespace CrazyGames
{
    public static class CrazyTaskUtil
    {
        public static Task<T> FromCallback<T>(System.Action<System.Action<T>> register)
        {
            var tcs = new TaskCompletionSource<T>();
            register(result => tcs.SetResult(result));
            return tcs.Task;
        }

        public static Task<T> FromCallback<T>(System.Action<System.Action<SdkError, T>> register)
        {
            var tcs = new TaskCompletionSource<T>();
            register((error, result) =>
            {
                // A non-null error faults the task, and the result passed with it is discarded.
                if (error != null)
                {
                    tcs.SetException(error);
                    return;
                }
                tcs.SetResult(result);
            });
            return tcs.Task;
        }
    }
}
