/*
 * Exposes the static shared flyout command through an injectable interface, so every instance
 * returns the same CompositeCommand.
 */
using synotro.Voice2Text.Contracts.Services;
using Prism.Commands;

namespace synotro.Voice2Text.Services
{
    public class ApplicationCommandsProxy : IApplicationCommands
    {
        public CompositeCommand ShowFlyoutCommand
        {
            get { return ApplicationCommands.ShowFlyoutCommand; }
        }
    }
}
