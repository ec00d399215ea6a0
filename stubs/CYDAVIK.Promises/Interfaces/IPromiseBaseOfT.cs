// Stand-in for the maker's CYDAVIK.Promises library.
using System;

namespace CYDAVIK.Promises.V1.Interfaces
{
    public interface IPromiseBase<T>
    {
        IPromiseBase<T> Then(Action<T> onResolved);
        IPromiseBase<T> Catch(Action<Exception> onRejected);
    }
}
