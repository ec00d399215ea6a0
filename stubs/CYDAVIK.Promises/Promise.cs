// Stand-in for the maker's CYDAVIK.Promises library: a promise without a value.
using System;

using CYDAVIK.Promises.V1.Interfaces;

namespace CYDAVIK.Promises.V1
{
    public class Promise : Promise<bool>, IPromiseBase
    {
        public void Resolve()
        {
            Resolve(true);
        }

        public IPromiseBase Then(Action onResolved)
        {
            Then(value => onResolved());
            return this;
        }

        IPromiseBase IPromiseBase.Catch(Action<Exception> onRejected)
        {
            Catch(onRejected);
            return this;
        }
    }
}
