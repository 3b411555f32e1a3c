using Prism.Commands;

namespace synotro.Voice2Text.Contracts.Services
{
    public interface IApplicationCommands
    {
        /// <summary>
        /// Executing it runs every child command registered with it.
        /// </summary>
        CompositeCommand ShowFlyoutCommand { get; }
    }
}
