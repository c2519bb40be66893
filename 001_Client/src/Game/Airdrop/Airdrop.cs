/*
 * Drives one supply crate through the Prepare, DropInProgress and Dropped states. The constructor
 * spawns a beacon at the spawn point and a hidden crate above it, and works out where the crate
 * will land. Update, called from AirdropManager.Update, advances the lifetime and runs the handler
 * for the current state. After Drop, the crate appears and falls once its lifetime reaches the
 * configured delay, then plays its landing effects. OpenProgress and Open drive the progress
 * object and the indicators shown while a player opens the crate.
 */
using System;
using Client.Game.Vehicle;
using Client.MonoBehaviours;
using static Client.MonoBehaviours.Settings;
using UnityEngine;
using AnimationState = UnityEngine.AnimationState;
using Object = UnityEngine.Object;

namespace Client.Game.Airdrop
{
	internal class Airdrop
	{
		internal readonly int id;

		internal readonly GameObject airdropBox;

		private readonly GameObject progressObject;

		private readonly Material progressMaterial;

		private readonly GameObject openIndicator;

		internal readonly Vector3 targetPosition;

		private AirdropSettings airdropSettings;

		private GameObject beacon;

		private bool startedDrop;

		private float openTime;

		private float openProgress;

		internal bool vehicleChecked;

		internal bool wasSeen;

		internal float LifeTime
		{
			get;
			private set;
		}

		internal bool IsVisible
		{
			get;
			private set;
		}

		internal State CurrentState
		{
			get;
			private set;
		}

		internal bool IsOpened
		{
			get;
			private set;
		}

		/// <summary>
		/// Clamped to the range 0 to 1. The progress object is shown only for non-zero values, and
		/// the shader receives 0 instead of 1 when the value is full.
		/// </summary>
		internal float OpenProgress
		{
			get
			{
				return this.openProgress;
			}
			set
			{
				this.openProgress = value;
				if (this.openProgress > 1f)
				{
					this.openProgress = 1f;
				}
				if (this.openProgress < 0f)
				{
					this.openProgress = 0f;
				}
				this.progressObject.SetActive(this.openProgress != 0f);
				this.progressMaterial.SetFloat("_Progress", (this.openProgress != 1f) ? this.openProgress : 0f);
			}
		}

		internal Airdrop(int id, Vector3 position, AirdropSettings airdropSettings, Action<GameObject> onCollisionHandler)
		{
			this.id = id;
			this.airdropSettings = airdropSettings;
			RaycastHit raycastHit;
			// Casts down from the crate's start height, reaching 10 units past the spawn point,
			// against the Default layer. The hit point becomes the landing target, or the spawn
			// point itself if nothing is hit.
			this.targetPosition = ((!Physics.Raycast(new Ray(position + new Vector3(0f, airdropSettings.height, 0f), Vector3.down), out raycastHit, airdropSettings.height + 10f, LayerMask.GetMask(new string[]
			{
				"Default"
			}))) ? position : raycastHit.point);
			this.beacon = Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Airdrop/Beacon"));
			this.beacon.transform.position = position;
			this.airdropBox = Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Airdrop/AirdropBox"));
			this.airdropBox.transform.position = position + new Vector3(0f, airdropSettings.height, 0f);
			// Collisions are passed on only while the crate has not landed; landing also clears
			// this handler.
			this.airdropBox.transform.GetComponentInChildren<AirdropBehaviour>().onEnter = delegate(GameObject go)
			{
				if (this.CurrentState != State.Dropped)
				{
					onCollisionHandler(go);
				}
			};
			// Visibility is taken from the beacon until the crate lands and from the crate after
			// that.
			this.airdropBox.transform.GetComponentInChildren<VisibleBehaviour>().setVisible = delegate(bool isVisible)
			{
				if (this.CurrentState != State.Dropped)
				{
					return;
				}
				this.IsVisible = isVisible;
			};
			this.beacon.transform.GetComponentInChildren<VisibleBehaviour>().setVisible = delegate(bool isVisible)
			{
				if (this.CurrentState == State.Dropped)
				{
					return;
				}
				this.IsVisible = isVisible;
			};
			// Stays hidden until UpdateDropInProgress starts the fall.
			this.airdropBox.SetActive(false);
			this.openIndicator = this.airdropBox.transform.Find("Airdrop_box/Red_indicator").gameObject;
			this.openIndicator.SetActive(false);
			this.progressObject = this.airdropBox.transform.Find("Progress").gameObject;
			this.progressMaterial = this.progressObject.GetComponent<MeshRenderer>().material;
			this.OpenProgress = 0f;
		}

		/// <summary>
		/// Only the first call has any effect. It records openTime for the indicator blinking in
		/// UpdateDropped.
		/// </summary>
		internal void Open()
		{
			if (this.IsOpened)
			{
				return;
			}
			this.IsOpened = true;
			this.openTime = Time.time;
			this.airdropBox.transform.Find("Airdrop_box/Green_indicator").gameObject.SetActive(false);
			this.progressObject.SetActive(false);
		}

		internal void Update()
		{
			// Lifetime counts from construction in every state, so time spent in Prepare counts
			// toward dropDelay.
			this.LifeTime += Time.deltaTime;
			switch (this.CurrentState)
			{
			case State.DropInProgress:
				this.UpdateDropInProgress();
				break;
			case State.Dropped:
				this.UpdateDropped();
				break;
			}
		}

		internal void Drop()
		{
			// AirdropManager calls this once per crate when its wave's drop time passes; a second
			// call throws.
			if (this.CurrentState != State.Prepare)
			{
				throw new InvalidOperationException("Drop enable from Prepare state only!");
			}
			this.CurrentState = State.DropInProgress;
		}

		private void UpdateDropInProgress()
		{
			if (this.startedDrop)
			{
				this.airdropBox.transform.position = Vector3.MoveTowards(this.airdropBox.transform.position, this.targetPosition, this.airdropSettings.landingSpeed * Time.deltaTime);
				// MoveTowards stops exactly on the target, so this equality ends the fall. At a
				// landingSpeed of 10, a fall of 50 units takes 5 seconds.
				if (this.airdropBox.transform.position == this.targetPosition)
				{
					this.CurrentState = State.Dropped;
					this.airdropBox.GetComponent<Animation>().Play();
					this.airdropBox.GetComponent<AudioSource>().Play();
					this.airdropBox.transform.Find("Dust").GetComponent<ParticleSystem>().Play();
					this.airdropBox.transform.GetComponentInChildren<AirdropBehaviour>().onEnter = null;
				}
			}
			else if (this.LifeTime >= this.airdropSettings.dropDelay)
			{
				this.startedDrop = true;
				this.airdropBox.SetActive(true);
				foreach (ParticleSystem particleSystem in this.beacon.GetComponentsInChildren<ParticleSystem>())
				{
					particleSystem.Stop();
				}
			}
		}

		private void UpdateDropped()
		{
			if (this.IsOpened)
			{
				// After opening, the indicator blinks for openIndicatorTime and then stays on.
				if (Time.time - this.openTime > this.airdropSettings.openIndicatorTime)
				{
					this.openIndicator.SetActive(true);
				}
				else
				{
					// Toggles every openIndicatorLoopDuration seconds. With a duration of 0.5, a
					// Time.time of 1.2 gives 2, which is even, so the indicator is on.
					this.openIndicator.SetActive((int)(Time.time / this.airdropSettings.openIndicatorLoopDuration) % 2 == 0);
				}
			}
		}

		internal enum State
		{
			Prepare,
			DropInProgress,
			Dropped
		}
	}
}
