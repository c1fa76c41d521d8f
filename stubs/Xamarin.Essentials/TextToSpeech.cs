// Stands in for Xamarin.Essentials.TextToSpeech (Xamarin.Essentials 1.8.1): there is no speaker here, so the spoken text is logged.
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class TextToSpeech
    {
        public static Task SpeakAsync(string text, CancellationToken cancelToken = default)
        {
            cancelToken.ThrowIfCancellationRequested();
            Trace.WriteLine($"[Xamarin.Essentials] TextToSpeech.SpeakAsync: {text}");
            return Task.CompletedTask;
        }
    }
}
