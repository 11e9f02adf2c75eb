namespace Ace.Utilities
{
    /// <summary>
    /// Builds messages from a template (<see cref="Ace.Ats.AtsAdvancedPanel.CreateMessageBuilder"/>);
    /// the project calls none of its members.
    /// </summary>
    public interface IMessageBuilder
    {
    }
}
