// Stand-in for the maker's CYDAVIK.Promises library: settles on the calling thread; a later handler still runs.
using System;
using System.Collections.Generic;

using CYDAVIK.Promises.V1.Interfaces;

namespace CYDAVIK.Promises.V1
{
    public class Promise<T> : IPromiseBase<T>
    {
        private readonly List<Action<T>> _resolvedHandlers = new List<Action<T>>();
        private readonly List<Action<Exception>> _rejectedHandlers = new List<Action<Exception>>();
        private bool _isResolved;
        private T _value;
        private Exception _exception;

        public void Resolve(T value)
        {
            _value = value;
            _isResolved = true;
            _resolvedHandlers.ForEach(handler => handler(value));
        }

        public void Reject(Exception exception)
        {
            _exception = exception;
            _rejectedHandlers.ForEach(handler => handler(exception));
        }

        public IPromiseBase<T> Then(Action<T> onResolved)
        {
            _resolvedHandlers.Add(onResolved);
            if (_isResolved)
            {
                onResolved(_value);
            }

            return this;
        }

        public IPromiseBase<T> Catch(Action<Exception> onRejected)
        {
            _rejectedHandlers.Add(onRejected);
            if (_exception != null)
            {
                onRejected(_exception);
            }

            return this;
        }
    }
}
