/*
 * An empty interface with no members; MainActivity implements it and is passed as the sender of
 * the speech-to-text messages.
 */
namespace CalsaVio.app
{
    public interface IMessageSender
    {
    }
}
