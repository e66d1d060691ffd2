// Stand-in for the Windows Runtime (Windows.Foundation): async operations as .NET tasks,
// event handler types and ValueSet.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Mva.Tests")]

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// In the Windows Runtime, IAsyncInfo offers Id, Status, ErrorCode, Cancel and Close. This stub
    /// offers none of those, only the underlying .NET Task.
    /// </summary>
    public interface IAsyncInfo
    {
        Task Task { get; }
    }

    public interface IAsyncAction : IAsyncInfo
    {
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        new Task<TResult> Task { get; }
    }

    internal class AsyncAction : IAsyncAction
    {
        public AsyncAction(Task task) { Task = task; }
        public Task Task { get; }
    }

    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        public AsyncOperation(Task<TResult> task) { Task = task; }
        public Task<TResult> Task { get; }
        Task IAsyncInfo.Task => Task;
    }

    internal static class Async
    {
        public static IAsyncAction Action(Task task) => new AsyncAction(task);
        public static IAsyncAction Done() => new AsyncAction(Task.CompletedTask);
        public static IAsyncOperation<T> Operation<T>(Task<T> task) => new AsyncOperation<T>(task);
        public static IAsyncOperation<T> Result<T>(T value) => new AsyncOperation<T>(Task.FromResult(value));
    }
}

namespace Windows.Foundation.Collections
{
    public class ValueSet : Dictionary<string, object>
    {
        /// <summary>
        /// Each value keeps its type across processes: it is written with its type name.
        /// </summary>
        internal JObject ToJson()
        {
            var json = new JObject();
            foreach (var pair in this)
            {
                json[pair.Key] = TypedValue.ToJson(pair.Value);
            }
            return json;
        }

        internal static ValueSet FromJson(JObject json)
        {
            var values = new ValueSet();
            foreach (var property in json.Properties())
            {
                values[property.Name] = TypedValue.FromJson((JObject)property.Value);
            }
            return values;
        }
    }

    internal static class TypedValue
    {
        public static JObject ToJson(object value) => new JObject
        {
            ["type"] = value?.GetType().FullName,
            ["value"] = value == null ? JValue.CreateNull() : JToken.FromObject(value)
        };

        public static object FromJson(JObject json)
        {
            var typeName = (string)json["type"];
            return typeName == null ? null : json["value"].ToObject(Type.GetType(typeName, true));
        }
    }
}

namespace System
{
    /// <summary>
    /// Lets the async operations be awaited, as .NET does for the Windows Runtime.
    /// </summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static TaskAwaiter GetAwaiter(this IAsyncAction source) => source.Task.GetAwaiter();

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) => source.Task.GetAwaiter();

        public static Task AsTask(this IAsyncAction source) => source.Task;

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) => source.Task;
    }
}
