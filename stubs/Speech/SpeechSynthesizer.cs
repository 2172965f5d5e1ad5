// Stands in for System.Speech.Synthesis, which Mono lacks: the voices are Debian's espeak-ng voices and
// SpeakAsync hands the text to espeak-ng. Only the members lanrilin's Notify.PlayVoice calls.
// When the environment variable LANRILIN_SPEECH_WAV names a file, speech is written there as WAV
// instead of played (for machines without a sound card).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace System.Speech.Synthesis
{
    public class VoiceInfo
    {
        internal VoiceInfo(string name, CultureInfo culture)
        {
            Name = name;
            Culture = culture;
        }

        /// <summary>
        /// The espeak-ng voice file name (such as "sit/cmn"), which espeak-ng -v accepts.
        /// </summary>
        public string Name { get; }

        public CultureInfo Culture { get; }
    }

    public class InstalledVoice
    {
        internal InstalledVoice(VoiceInfo voiceInfo)
        {
            VoiceInfo = voiceInfo;
        }

        /// <summary>
        /// Every voice espeak-ng lists can speak.
        /// </summary>
        public bool Enabled { get; } = true;

        public VoiceInfo VoiceInfo { get; }
    }

    public class SpeechSynthesizer
    {
        private string voice;

        /// <summary>
        /// The voices from `espeak-ng --voices`. Mandarin (language cmn) reports the culture zh-CN.
        /// </summary>
        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("espeak-ng", "--voices");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            string listing;
            using (Process process = Process.Start(startInfo))
            {
                listing = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }

            // Columns: Pty Language Age/Gender VoiceName File Other-languages. The first line is the heading.
            List<InstalledVoice> voices = new List<InstalledVoice>();
            string[] lines = listing.Split('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                string[] columns = lines[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length >= 5)
                {
                    voices.Add(new InstalledVoice(new VoiceInfo(columns[4], ToCulture(columns[1]))));
                }
            }
            return voices.AsReadOnly();
        }

        public void SelectVoice(string name)
        {
            foreach (InstalledVoice installed in GetInstalledVoices())
            {
                if (installed.VoiceInfo.Name == name)
                {
                    voice = name;
                    return;
                }
            }
            throw new ArgumentException("No installed voice is named " + name, nameof(name));
        }

        /// <summary>
        /// Starts espeak-ng on the text with the selected voice and returns without waiting for it.
        /// </summary>
        public void SpeakAsync(string textToSpeak)
        {
            // The text goes through standard input as UTF-8, so no quoting is needed.
            string arguments = "-b 1";
            if (voice != null)
            {
                arguments += " -v " + voice;
            }
            string wav = Environment.GetEnvironmentVariable("LANRILIN_SPEECH_WAV");
            if (!string.IsNullOrEmpty(wav))
            {
                arguments += " -w \"" + wav + "\"";
            }
            ProcessStartInfo startInfo = new ProcessStartInfo("espeak-ng", arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            using (Process process = Process.Start(startInfo))
            {
                byte[] text = Encoding.UTF8.GetBytes(textToSpeak);
                process.StandardInput.BaseStream.Write(text, 0, text.Length);
                process.StandardInput.Close();
            }
        }

        private static CultureInfo ToCulture(string language)
        {
            if (language == "cmn" || language.StartsWith("cmn-"))
            {
                return CultureInfo.GetCultureInfo("zh-CN");
            }
            try
            {
                return CultureInfo.GetCultureInfo(language);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }
    }
}
