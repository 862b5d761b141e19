using System.Threading.Tasks;

namespace GarmeVan.Modules.SpeechRecognizer.Engines
{
    public partial class Cortana
    {
        /// <summary>Stops the WinRT recognizer's session and releases it (run on the engine's dispatcher).</summary>
        private async Task ReleaseCortanaEngine()
        {
            var recognizer = cortanaRecognizer;
            if (recognizer == null)
                return;

            cortanaRecognizer = null;
            recognizer.ContinuousRecognitionSession.ResultGenerated -= CortanaRecognizer_ResultGenerated;
            try
            {
                await recognizer.ContinuousRecognitionSession.CancelAsync();
            }
            catch
            {
            }

            recognizer.Dispose();
        }
    }
}
