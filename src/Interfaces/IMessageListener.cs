/*
 * Listener for MessageType notices such as oversized data or overwrite.
 */
namespace Fenbevel.Interfaces {
    public interface IMessageListener {
        void onMessage(MessageType message);
    }
}
