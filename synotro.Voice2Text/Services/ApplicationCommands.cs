/*
 * Holds one process-wide composite command that any view model can register with.
 */
using Prism.Commands;

namespace synotro.Voice2Text.Services
{
    public static class ApplicationCommands
    {
        public static CompositeCommand ShowFlyoutCommand = new CompositeCommand();
    }
}
