using System;
using GalaSoft.MvvmLight.Command;

namespace NExtensions.Input
{
    /// <summary>
    /// Command of the view models, with RaiseCanExecuteChanged.
    /// </summary>
    public class Command : RelayCommand
    {
        public Command(Action execute) : base(execute)
        {
        }

        public Command(Action execute, Func<bool> canExecute) : base(execute, canExecute)
        {
        }
    }

    /// <summary>
    /// Command whose parameter is handed to the action as a T.
    /// </summary>
    public class Command<T> : RelayCommand<T>
    {
        public Command(Action<T> execute) : base(execute)
        {
        }
    }
}
