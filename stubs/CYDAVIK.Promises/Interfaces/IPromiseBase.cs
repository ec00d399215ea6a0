// Stand-in for the maker's CYDAVIK.Promises library.
using System;

namespace CYDAVIK.Promises.V1.Interfaces
{
    public interface IPromiseBase
    {
        IPromiseBase Then(Action onResolved);
        IPromiseBase Catch(Action<Exception> onRejected);
    }
}
