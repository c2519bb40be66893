/*
 * Shows short timed text messages on the HUD, cycling through a pool of at most three note objects
 * under the messenger's Content transform. ShowMessage takes a note from GetInvisibleNote, sets
 * its display time and shows it. Each note's UITimer is ticked by the HUD passed in as updater and
 * hides the note when its interval elapses. Notes are reused by rotating position, so a fourth
 * message overwrites the oldest slot whether or not it is still showing.
 */
using Client.UI;
using UnityEngine;
using System.Collections.Generic;
using Client.UI.Concealers.Builders;

namespace Client.Game.HUD
{
    class Messenger
    {
        /// <summary>
        /// One message label with its own concealer and timer. The concealer comes from the shared
        /// builder after the builder's TargetObject is pointed at this note's object.
        /// </summary>
        private class Note
        {
            private Transform transform;
            private ITextMeshProUGUIAdapter messageLabel;

            private Client.UI.Concealers.IObjectConcealer concealer;
            private UITimer timer;

            public Note(Transform root, ConcealerBuilder concealerBuilder, IObservable<IUpdatable> timerUpdater)
            {
                transform = root;
                messageLabel = root.GetComponent<ITextMeshProUGUIAdapter>();
                timer = new UITimer(timerUpdater);

                // Default duration; ShowMessage sets it again before every Show.
                ShowTime = 5.0f;

                timer.OnTimeElapsed.AddListener(Hide);

                concealerBuilder.TargetObject = transform.gameObject;
                concealer = concealerBuilder.BuildConcealer();
            }

            public float ShowTime
            {
                set
                {
                    // Negative intervals are clamped to zero before they reach the timer.
                    if (value < 0.0f)
                        value = 0.0f;
                    timer.SetInterval(value);
                }
            }

            public bool IsVisible { get { return concealer.IsVisible; } }

            public void Show(string message)
            {
                messageLabel.Text = message;
                // Moving the note to the end of its parent's children draws it over older notes
                // and orders it after them.
                transform.SetAsLastSibling();
                concealer.Show();
                timer.Start();
            }

            public void Hide()
            {
                concealer.Hide();
            }
        }

        private Transform notePrefab;
        private Transform contentTransform;
        private IObservable<IUpdatable> updater;

        private const int maxNotes = 3;
        private List<Note> notes = new List<Note>();
        private int lastNote = 0;

        public readonly Transform transform;

        private ConcealerBuilder concealerBuilder;
        
        public Messenger(HUDView hud, string path)
        {
            var messengerPrefab = Resources.Load<Transform>(path);
            // The note template is taken from the loaded asset, not from the instance, so later
            // clones start from the prefab rather than from a note already in use.
            notePrefab = messengerPrefab.Find("Content/Message");
            transform = GameObject.Instantiate(messengerPrefab, hud.canvas.transform, false);

            contentTransform = transform.Find("Content");

            concealerBuilder = new AlphaScaleConcealerBuilder(hud);

            updater = hud;
        }

        public void ShowMessage(string message, float time = 5.0f)
        {
            Note note = GetInvisibleNote();
            note.ShowTime = time;
            note.Show(message);
        }

        private Note GetInvisibleNote()
        {
            // On the first call the note already inside the instance becomes slot 0. That same
            // call then clones a new note into slot 1 and returns it, so the first three messages
            // land in slots 1, 2 and then 0.
            if (notes.Count == 0)
                notes.Add(new Note(transform.Find("Content/Message"), concealerBuilder, updater));

            int index = -1;

            if (notes.Count < maxNotes)
            {
                notes.Add(InstantiateNewNote());
                index = notes.Count - 1;
            }
            else
            {
                // Once the pool is full, slots rotate: with lastNote at 2 the index becomes 3,
                // wraps to 0, and that note is reused even if it is still visible.
                index = lastNote + 1;
                if (index >= maxNotes)
                    index -= maxNotes;
            }

            lastNote = index;
            return notes[index];
        }

        private Note InstantiateNewNote()
        {
            Transform noteTransform = GameObject.Instantiate(notePrefab, contentTransform, false);
            return new Note(noteTransform, concealerBuilder, updater);
        }
    }
}
