// Replacement for Prism.Core's Prism.Commands (DelegateCommand, DelegateCommand<T>), written from
// the app's view models.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;
        protected Func<object, bool> CanExecuteMethod = parameter => true;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => CanExecuteMethod(parameter);

        public abstract void Execute(object parameter);

        /// <summary>
        /// Raised on the thread the command was made on, so bound buttons update on the UI thread.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
            {
                return;
            }
            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
            {
                _synchronizationContext.Post(o => handler(this, EventArgs.Empty), null);
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// CanExecute returns the property's current value, and CanExecuteChanged follows its
        /// owner's PropertyChanged for that property. The owner must be INotifyPropertyChanged.
        /// </summary>
        protected void ObservesCanExecuteProperty(Expression<Func<bool>> canExecuteExpression)
        {
            var member = (MemberExpression)canExecuteExpression.Body;
            var owner = (INotifyPropertyChanged)Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            var propertyName = member.Member.Name;
            var canExecute = canExecuteExpression.Compile();
            CanExecuteMethod = parameter => canExecute();
            owner.PropertyChanged += (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName)
                {
                    RaiseCanExecuteChanged();
                }
            };
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action _executeMethod;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        /// <summary>
        /// Null delegates are not rejected in this stub; Prism throws ArgumentNullException for
        /// them.
        /// </summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod;
            CanExecuteMethod = parameter => canExecuteMethod();
        }

        public override void Execute(object parameter) => _executeMethod();

        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            ObservesCanExecuteProperty(canExecuteExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> _executeMethod;

        /// <summary>
        /// Prism rejects a non-nullable value type for T when the command is made; this stub
        /// accepts it, and it then fails in Execute on a null parameter.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public override void Execute(object parameter) => _executeMethod((T)parameter);
    }
}
