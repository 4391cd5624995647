// Base for view models: property change notification and disposal.
using System;
using System.Windows;

namespace BrineLia
{
    public class BaseViewModel : Notify, IDisposable
    {
        private readonly Window _view;

        protected BaseViewModel(Window view)
        {
            _view = view;
        }

        public virtual void Dispose()
        {
        }
    }
}
