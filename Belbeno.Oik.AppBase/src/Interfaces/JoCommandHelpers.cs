using System.Windows;
using System.Windows.Input;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Runs the command of a command source (a clickable item) as WPF's buttons do: a routed
    /// command goes to the source's CommandTarget, else to the source itself; any other command
    /// gets the CommandParameter. The command runs only when it can execute.
    /// </summary>
    public static class JoCommandHelpers
    {
        public static bool CanExecuteCommandSource(ICommandSource commandSource)
        {
            var command = commandSource.Command;
            if (command == null)
                return false;
            if (command is RoutedCommand routedCommand)
                return routedCommand.CanExecute(commandSource.CommandParameter, commandSource.CommandTarget ?? commandSource as IInputElement);
            return command.CanExecute(commandSource.CommandParameter);
        }

        public static void ExecuteCommandSource(ICommandSource commandSource)
        {
            var command = commandSource.Command;
            if (command == null)
                return;
            var parameter = commandSource.CommandParameter;
            if (command is RoutedCommand routedCommand)
            {
                var target = commandSource.CommandTarget ?? commandSource as IInputElement;
                if (routedCommand.CanExecute(parameter, target))
                    routedCommand.Execute(parameter, target);
            }
            else if (command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
