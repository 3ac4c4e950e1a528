/*
 * Base class for bindable objects that raises PropertyChanged either from a property name or from
 * a property lambda. Both routes end in OnPropertyChanged, which derived classes can override.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;

namespace Publisher.Infrastructure.Observers
{
    [Serializable]
    public class ObservableObject : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        /// <summary>
        /// Marking the backing field NonSerialized keeps subscribed handlers out of the serialized
        /// data of a [Serializable] instance.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying the delegate to a local first means a handler that unsubscribes on another
            // thread, between the null check and the call, cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // A lambda such as () => Name is reduced to a property name by PropertySupport and
            // then raised through the string overload.
            string propertyName = PropertySupport.ExtractPropertyName(propertyExpression);
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are dropped wherever DEBUG is not
        /// defined.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            _ = TypeDescriptor.GetProperties(this)[propertyName];
        }
        #endregion
    }
}
