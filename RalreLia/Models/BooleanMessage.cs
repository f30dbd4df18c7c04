/*
 * Pairs a success flag with a message, so a call can return an outcome and its explanation
 * together.
 */
namespace RalreLia.Models
{
    public class BooleanMessage
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public BooleanMessage()
        {

        }
        public BooleanMessage(bool success, string message)
        {
            this.Success = success;
            this.Message = message;
        }
    }
}
