// Stands in for Acr.UserDialogs: a prompt is asked through the phone's user (Phone.Ask); an empty
// or missing answer is the Cancel button.
using System.Threading;
using System.Threading.Tasks;
using Stubs;

namespace Acr.UserDialogs
{
    public enum InputType { Number, DecimalNumber }

    public class PromptResult
    {
        internal PromptResult(bool ok, string value) { Ok = ok; Value = value; }

        public bool Ok { get; }
        public string Value { get; }
    }

    public interface IUserDialogs
    {
        Task<PromptResult> PromptAsync(string message, string title, string okText, string cancelText, string placeholder, InputType inputType, CancellationToken? cancelToken = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new PhoneDialogs();
    }

    class PhoneDialogs : IUserDialogs
    {
        public async Task<PromptResult> PromptAsync(string message, string title, string okText, string cancelText, string placeholder, InputType inputType, CancellationToken? cancelToken = null)
        {
            var hint = string.IsNullOrEmpty(placeholder) ? "" : " [" + placeholder + "]";
            var answer = await Phone.Ask(title + " " + message + hint + " (" + inputType + "; " + okText + ": type a value, " + cancelText + ": empty line)");
            // An empty answer counts as Cancel here, while in the library Ok reports which button
            // was pressed, so an empty value accepted with OK stays Ok.
            return string.IsNullOrEmpty(answer) || cancelToken?.IsCancellationRequested == true
                ? new PromptResult(false, answer) : new PromptResult(true, answer);
        }
    }
}
