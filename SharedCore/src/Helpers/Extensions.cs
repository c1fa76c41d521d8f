using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SharedCore.Logging;

namespace SharedCore.Helpers
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets the task run on without waiting for it. A failure is logged under the caller's
        /// name and then rethrown on the thread pool (unobserved), so it is not lost.
        /// </summary>
        public static void ForgetOrThrow(this Task task, [CallerMemberName] string callerName = "")
        {
            task.ContinueWith(t =>
            {
                Exception exception = t.Exception?.GetBaseException() ?? t.Exception;
                Logger.Error(nameof(TaskExtensions), $"Background task of {callerName} failed: {exception}", exception);
                throw t.Exception;
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Hides all but the first and last character behind stars, for logging secrets and
        /// personal data: "secret" gives "s****t". Texts of up to two characters become all stars.
        /// </summary>
        public static string MaskWithStars(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text ?? string.Empty;
            }

            if (text.Length <= 2)
            {
                return new string('*', text.Length);
            }

            return text[0] + new string('*', text.Length - 2) + text[text.Length - 1];
        }

        /// <summary>
        /// The text itself, or an empty string for null (for platform strings that may be null).
        /// </summary>
        public static string GetValue(this string text)
        {
            return text ?? string.Empty;
        }

        /// <summary>
        /// The number as the dialer needs it: digits only, with a leading "+" kept; for example
        /// "+46 70-123 45 67" gives "+46701234567".
        /// </summary>
        public static string ToPhonenumberOnly(this string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return string.Empty;
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder(phoneNumber.Length);
            string trimmed = phoneNumber.Trim();
            if (trimmed.StartsWith("+"))
            {
                builder.Append('+');
            }
            foreach (char c in trimmed)
            {
                if (char.IsDigit(c))
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }
}
