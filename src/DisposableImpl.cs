using System;
using System.Reactive.Disposables;

namespace Resto.Front.Api.KitchenOrderUpdater
{
    public class DisposableImpl : IDisposable
    {
        /// <summary>
        /// Контейнер ресурсов для освобождения в Dispose.
        /// </summary>
        protected readonly CompositeDisposable Resources = new CompositeDisposable();

        /// <summary>
        /// Реализация интерфейса IDisposable.
        /// </summary>
        public virtual void Dispose()
        {
            Resources.Dispose();
        }
    }
}
