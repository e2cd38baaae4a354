/*
 * Message codes 200 to 202 passed to IMessageListener.
 */
namespace Fenbevel.Interfaces {
    public enum MessageType {
        illegal_data_size = 200,
        overwrite = 201,
        attempts_exceeded = 202
    }
}
