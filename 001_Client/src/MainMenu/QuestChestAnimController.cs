/*
 * Turns chest animation callbacks into effects: the drop and open effect objects are switched on,
 * their sounds played, and a completion callback, set beforehand by SetCompleteCallback, is called
 * once. Both effect objects are switched off on Awake and whenever the component is disabled, so
 * each showing starts with them hidden.
 */
using System;
using UnityEngine;

namespace Client.MainMenu
{
    public sealed class QuestChestAnimController : MonoBehaviour
    {
        [SerializeField]
        private GameObject dropEffectGameObject;
        [SerializeField]
        private GameObject openEffectGameObject;
        [SerializeField]
        private AudioSource dropEffectAudioSource; 
        [SerializeField]
        private AudioSource openEffectAudioSource;
        
        private Action onComplete;

        internal void SetCompleteCallback(Action callback)
        {
            onComplete = callback;
        }
        private void Awake()
        {
            dropEffectGameObject.SetActive(false);
            openEffectGameObject.SetActive(false);
        }

        private void OnDisable()
        {
            dropEffectGameObject.SetActive(false);
            openEffectGameObject.SetActive(false);
        }

        private void ChestDropAnimationEvent()
        {
            dropEffectGameObject.SetActive(true);
        }
        
        private void ChestOpenAnimationEvent()
        {
            openEffectGameObject.SetActive(true);
        }

        private void ChestAnimationCompleteEvent()
        {
            // The callback is cleared after it runs, so it fires at most once per
            // SetCompleteCallback.
            onComplete?.Invoke();
            onComplete = null;
        }
        
        private void ChestDropAudioAnimationEvent()
        {
            dropEffectAudioSource.Play();
        }

        private void ChestOpenAudioAnimationEvent()
        {
            openEffectAudioSource.Play();
        }
    }
}
