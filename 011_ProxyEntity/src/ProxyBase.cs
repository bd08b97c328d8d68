using System;
using System.ComponentModel;

namespace Proxy.Entity
{

    /// <summary>
    /// The base class for all Proxy Entity classes. It inherits from the IDisposable interface, and is md to add an implementation
    /// for the Dispose() method. This way, all of the Proxy Entity classes have common Dispose() methods. 
    /// </summary>
    /// 
    public abstract class ProxyBase : IDisposable
    {
        /// <summary>
        /// Disposed together with the entity, so every derived entity shares one Dispose path.
        /// </summary>
        private Component component = new Component();

        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is true from Dispose and false from the finalizer, where managed members must
        /// not be touched. The flag makes repeated calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    component.Dispose();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~ProxyBase()
        {
            Dispose(false);
        }
    }
}
