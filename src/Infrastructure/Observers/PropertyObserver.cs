using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Publisher.Infrastructure.Observers
{
    /// <summary>
    /// Calls the handler registered for a property of the source each time the source raises
    /// PropertyChanged for that property.
    /// </summary>
    public class PropertyObserver<T> where T : INotifyPropertyChanged
    {
        private readonly T _source;
        private readonly Dictionary<string, Action<T>> _handlers = new Dictionary<string, Action<T>>();

        public PropertyObserver(T source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            _source = source;
            // The subscription is never removed, so the source keeps this observer and its
            // handlers alive for as long as the source lives.
            _source.PropertyChanged += OnPropertyChanged;
        }

        public PropertyObserver<T> RegisterHandler(Expression<Func<T, object>> expression, Action<T> handler)
        {
            // Registering the same property again replaces its handler. Returning this lets
            // registrations be chained.
            _handlers[PropertySupport.GetPropertyName(expression.Body)] = handler;
            return this;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null PropertyName, which signals that every property changed, runs no handler.
            if (e.PropertyName != null && _handlers.TryGetValue(e.PropertyName, out var handler))
            {
                handler(_source);
            }
        }
    }
}
