/*
 * Stand-in for the Windows Runtime's Windows.Foundation namespaces, which do not exist on Linux:
 * the metadata attributes that the library's contract carries, an IAsyncAction that a C# caller
 * can await (made from a Task), HResult and IVector<T>.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation.Metadata
{
    /// <summary>
    /// Gives a Windows Runtime type its interface id.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class GuidAttribute : Attribute
    {
        public GuidAttribute(uint a, ushort b, ushort c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k)
        {
        }
    }

    /// <summary>
    /// Names the version of the contract a type first appeared in.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class VersionAttribute : Attribute
    {
        public VersionAttribute(uint version)
        {
        }
    }

    /// <summary>
    /// Marks an interface that only the given class may implement.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ExclusiveToAttribute : Attribute
    {
        public ExclusiveToAttribute(Type typeName)
        {
        }
    }

    /// <summary>
    /// Gives one of several same-named methods its own name in the metadata.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class OverloadAttribute : Attribute
    {
        public OverloadAttribute(string method)
        {
        }
    }

    /// <summary>
    /// Picks the overload that languages without overloading by type call.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DefaultOverloadAttribute : Attribute
    {
        public DefaultOverloadAttribute()
        {
        }
    }

    /// <summary>
    /// Names the factory interface whose methods construct the class.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ActivatableAttribute : Attribute
    {
        public ActivatableAttribute(Type type, uint version)
        {
        }
    }
}

namespace Windows.Foundation
{
    /// <summary>
    /// An asynchronous action with no result, which a C# caller awaits.
    /// </summary>
    public interface IAsyncAction
    {
        TaskAwaiter GetAwaiter();
    }

    /// <summary>
    /// Turns a Task into an IAsyncAction.
    /// </summary>
    public static class AsyncActionExtensions
    {
        public static IAsyncAction AsAsyncAction(this Task task)
        {
            return new TaskAction(task);
        }

        private sealed class TaskAction : IAsyncAction
        {
            private readonly Task _task;

            public TaskAction(Task task)
            {
                this._task = task;
            }

            public TaskAwaiter GetAwaiter()
            {
                return this._task.GetAwaiter();
            }
        }
    }

    /// <summary>
    /// An error code, which C# callers see as an Exception.
    /// </summary>
    public struct HResult
    {
    }
}

namespace Windows.Foundation.Collections
{
    /// <summary>
    /// A Windows Runtime list, which C# callers see as an IList.
    /// </summary>
    public interface IVector<T> : IList<T>
    {
    }
}
