/*
 * Wraps one Component entity for data binding and forwards its id, name and friendly name straight
 * to that entity, so edits land on the wrapped object. The name and friendly name raise change
 * notifications only when the new value differs, while the id and the Component reference change
 * without notifying.
 */
namespace Publisher.ViewModels
{
    using Infrastructure.Observers;
    using Zentato.Entities;
    using System.Linq.Expressions;

    public class ComponentViewModel : ObservableObject
    {
        private Component _component;

        public ComponentViewModel(Component component)
        {
            // A null argument is replaced by a new GeneralComponent, so the forwarding properties
            // can dereference Component right after construction.
            if (component == null)
            {
                component = new GeneralComponent();
            }
            _component = component;
        }

        public Component Component
        {
            get { return _component; }
            set { _component = value; }
        }

        public int ComponentId
        {
            get { return Component.ComponentId; }
            set { Component.ComponentId = value; }
        }

        public string ComponentName
        {
            get { return Component.Name; }
            set
            {
                if (value != Component.Name)
                {
                    Component.Name = value;
                    RaisePropertyChanged(() => ComponentName);
                }
            }
        }

        public string ComponentFriendlyName
        {
            get { return Component.FriendlyName; }
            set
            {
                if (value != Component.FriendlyName)
                {
                    Component.FriendlyName = value;
                    RaisePropertyChanged(() => ComponentFriendlyName);
                }
            }
        }
    }
}
