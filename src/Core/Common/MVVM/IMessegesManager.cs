namespace Melradex.Core.Common.MVVM
{
    /// <summary>
    /// The COM face of the messages manager: sends a message to every registrant.
    /// </summary>
    public interface IMessegesManager
    {
        void SendMessage(string message, string parameters);
    }
}
