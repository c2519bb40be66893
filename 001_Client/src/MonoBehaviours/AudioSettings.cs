/*
 * Keeps the on/off state of music and sound effects in PlayerPrefs and applies it to the master
 * audio mixer. A stored 1, the default when the key is missing, sets the parameter to 0 dB, and a
 * stored 0 sets it to -100 dB. Init applies both stored values, while each component instance
 * binds a SwitchButton to one of the two settings.
 */
using Client.UI;
using UnityEngine;

namespace Client.MonoBehaviours
{
    [RequireComponent(typeof(SwitchButton))]
    public sealed class AudioSettings : MonoBehaviour
    {
        public enum Type : byte
        {
            SoundEffects,
            Music
        }

        public AudioSettings.Type type;

        private void Awake()
        {
            var switchButton = GetComponent<SwitchButton>();
            switchButton.IsEnabled = PlayerPrefs.GetInt(GetName(type), 1) != 0;
            switchButton.OnClick.AddListener(() =>
            {
                PlayerPrefs.SetInt(GetName(type), switchButton.IsEnabled ? 1 : 0);
                // The value just saved is read back, so the mixer always matches what PlayerPrefs
                // holds.
                Main.MasterAudioMixer.SetFloat(GetName(type), -100f * (1 - PlayerPrefs.GetInt(GetName(type), 1)));
            });
        }

        private static string GetName(AudioSettings.Type type)
        {
            // The same string is used as the PlayerPrefs key and as the mixer parameter name.
            return type == AudioSettings.Type.Music ? "MusicVolume" : "SoundEffectsVolume";
        }

        internal static void Init()
        {
            Main.MasterAudioMixer.SetFloat(AudioSettings.GetName(AudioSettings.Type.Music),
                -100f * (1 - PlayerPrefs.GetInt(AudioSettings.GetName(AudioSettings.Type.Music), 1)));
            Main.MasterAudioMixer.SetFloat(AudioSettings.GetName(AudioSettings.Type.SoundEffects),
                -100f * (1 - PlayerPrefs.GetInt(AudioSettings.GetName(AudioSettings.Type.SoundEffects), 1)));
        }
    }
}
