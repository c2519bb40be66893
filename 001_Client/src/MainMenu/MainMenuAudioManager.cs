/*
 * Plays menu sounds by loading audio prefabs by name from the Resources folder and instantiating
 * them. PlayAndDestroy sends the prefab's AudioSource to the shared sound-effect mixer group and
 * destroys the instance once its clip has had time to finish; if there is no AudioSource or no
 * clip, it logs a warning and destroys the instance at once. PlayMatchFound instantiates its
 * prefab without scheduling a destroy or setting the mixer group.
 */
using UnityEngine;

namespace Client.MainMenu
{
    class MainMenuAudioManager
    {
        private const string prefabsPath = "Prefabs/Audio/MainMenu/UI/";

        internal void PlayMatchFound()
        {
            Object.Instantiate(Resources.Load<GameObject>(prefabsPath + "MatchFound"));
        }

        internal void PlayCharacterUnlocked()
        {
            PlayAndDestroy("CharacterUnlocked");
        }

        internal static void PlayRatingChange()
        {
            PlayAndDestroy("RatingChange");
        }

        internal static void PlayNewLeague()
        {
            PlayAndDestroy("NewRank");
        }

        private static void PlayAndDestroy(string name)
        {
            var sound = Object.Instantiate(Resources.Load<GameObject>(prefabsPath + name));

            var audioSource = sound.GetComponent<AudioSource>();

            if (!audioSource)
            {
                Debug.LogWarning(name + " object does not contains an AudioSource component!");
                Object.Destroy(sound);
                return;
            }

            audioSource.outputAudioMixerGroup = Main.SoundEffectAudioMixerGroup;

            var clip = audioSource.clip;

            if (!clip)
            {
                Debug.LogWarning(name + " object AudioSource component clip == null");
                Object.Destroy(sound);
                return;
            }

            // Destruction waits for the clip's length, so the sound can play to its end.
            Object.Destroy(sound, clip.length);
        }
    }
}
