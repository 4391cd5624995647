// Base for view models: property change notification and disposal.
using System;
using System.Windows;

namespace BrineLia
{
    public class BaseViewModel : Notify, IDisposable
    {
        protected BaseViewModel(Window view)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
