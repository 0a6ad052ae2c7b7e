/*
 * Base for view models that raise INotifyPropertyChanged and track whether anything changed. Both
 * RaiseAndSetIfChanged overloads compare old and new values with the default equality comparer.
 * Only when the values differ do they store the new value, raise PropertyChanged under the
 * caller's member name and set WasModified, which also notifies the parent view model if one is
 * set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace UpdateConnected.ViewModels
{
    internal class ObservableObject : INotifyPropertyChanged
    {
        protected ObservableObject? _parentViewModel;
        protected bool _wasModified = false;

        public ObservableObject? ParentViewModel { get { return _parentViewModel; } }
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the name when called from a property; passing a name explicitly
        /// announces a different, dependent property.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = null!)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected void Invoke(Action callback)
        {
            // Runs the callback synchronously on the UI dispatcher; with no current Application it
            // does nothing.
            Application.Current?.Dispatcher.Invoke(callback);
        }

        /// <summary>
        /// Setter-based form for values without a field that can be passed by ref. It logs each
        /// step at debug level and throws ArgumentNullException before any change when the name or
        /// setter is null.
        /// </summary>
        protected bool RaiseAndSetIfChanged<TProp>(Action<TProp> setter, TProp oldValue, TProp newValue, [CallerMemberName] string? propertyName = null)
        {
            if (propertyName == null)
            {
                Logger.WriteLine("[RaiseAndSetIfChanged]: propertyName is null", Logger.Levels.DebugMessage);
                throw new ArgumentNullException(nameof(propertyName));
            }
            if (setter == null)
            {
                Logger.WriteLine("[RaiseAndSetIfChanged]: setter is null", Logger.Levels.DebugMessage);
                throw new ArgumentNullException(nameof(setter));
            }
            Logger.WriteLine($"[RaiseAndSetIfChanged]: {propertyName}: old = {oldValue}, new = {newValue} ", Logger.Levels.DebugMessage);

            // For reference types without an Equals override this compares references, so a
            // different object with equal contents still counts as a change.
            if (EqualityComparer<TProp>.Default.Equals(oldValue, newValue))
            {
                Logger.WriteLine("[RaiseAndSetIfChanged]: newValue equals oldValue", Logger.Levels.DebugMessage);
                return false;
            }

            Logger.WriteLine($"[RaiseAndSetIfChanged]: Setting the new value: {propertyName} = {newValue}", Logger.Levels.DebugMessage);
            setter(newValue);

            Logger.WriteLine($"[RaiseAndSetIfChanged]: Raising OnPropertyChanged({propertyName})", Logger.Levels.DebugMessage);
            OnPropertyChanged(propertyName);

            WasModified = true;

            return true;
        }


        protected bool RaiseAndSetIfChanged<TProp>(ref TProp backingField, TProp newValue, [CallerMemberName] string? propertyName = null)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (EqualityComparer<TProp>.Default.Equals(backingField, newValue))
            {
                return false;
            }

            backingField = newValue;

            OnPropertyChanged(propertyName);

            WasModified = true;

            return true;
        }


        /// <summary>
        /// Set to true on every real change and never reset in this class. The setter notifies this
        /// object and the parent even when the value is the same.
        /// </summary>
        public virtual bool WasModified
        {
            get => _wasModified;
            set
            {
                _wasModified = value;
                OnPropertyChanged(nameof(WasModified));
                _parentViewModel?.OnPropertyChanged(nameof(WasModified));
            }
        }
    }
}
